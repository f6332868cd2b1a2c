#region 引用命名空间
using System.Drawing;
#endregion

namespace Mivatia.AnalyzIRFileSDK {
		/// <summary>
		/// NORVAVAN 控件库中使用的颜色值
		/// </summary>
		public sealed class NORVAVANBrushes {

				#region 画刷属性区

				/// <summary>
				/// Every getter returns a new SolidBrush, which the caller owns and must dispose.
				/// </summary>
				public static Brush Transparent {
						get {
								return new SolidBrush(NORVAVANColors.Transparent);
						}
				}
				public static Brush SemiTransparent {
						get {
								return new SolidBrush(NORVAVANColors.SemiTransparent);
						}
				}
				public static Brush ControlLightLight {
						get {
								return new SolidBrush(NORVAVANColors.ControlLightLight);
						}
				}
				public static Brush ControlLight {
						get {
								return new SolidBrush(NORVAVANColors.ControlLight);
						}
				}
				public static Brush Control {
						get {
								return new SolidBrush(NORVAVANColors.Control);
						}
				}
				public static Brush ControlDark {
						get {
								return new SolidBrush(NORVAVANColors.ControlDark);
						}
				}
				public static Brush ControlDarkDark {
						get {
								return new SolidBrush(NORVAVANColors.ControlDarkDark);
						}
				}
				public static Brush Window {
						get {
								return new SolidBrush(NORVAVANColors.Window);
						}
				}
				public static Brush ControlText {
						get {
								return new SolidBrush(NORVAVANColors.ControlText);
						}
				}
				public static Brush DisabledControl {
						get {
								return new SolidBrush(NORVAVANColors.DisabledControl);
						}
				}
				public static Brush HotBadgeBack {
						get {
								return new SolidBrush(NORVAVANColors.HotBadgeBack);
						}
				}
				public static Brush ColdBadgeBack {
						get {
								return new SolidBrush(NORVAVANColors.ColdBadgeBack);
						}
				}
				public static Brush DeltaBadgeBack {
						get {
								return new SolidBrush(NORVAVANColors.DeltaBadgeBack);
						}
				}
				public static Brush IRImageBack {
						get {
								return new SolidBrush(NORVAVANColors.IRImageBack);
						}
				}
				public static Brush Palette {
						get {
								return new SolidBrush(NORVAVANColors.Palette);
						}
				}
				public static Brush ImagePalette {
						get {
								return new SolidBrush(NORVAVANColors.ImagePalette);
						}
				}
				public static Brush HistogramBack {
						get {
								return new SolidBrush(NORVAVANColors.HistogramBack);
						}
				}
				public static Brush MarkerWhite {
						get {
								return new SolidBrush(NORVAVANColors.MarkerWhite);
						}
				}
				#endregion
		}

		/// <summary>
		/// NORVAVAN 控件库中使用的颜色值
		/// </summary>
		public sealed class NORVAVANColors {
				#region 常量

				/// <summary>
				/// NextColor hands these out in order and wraps after the last one.
				/// </summary>
				static Color[] RotateColors=new Color[]{
							System.Drawing.Color.FromArgb(140, 0,0),
							System.Drawing.Color.FromArgb(215,105,25),
							System.Drawing.Color.FromArgb(0, 100, 0),
							System.Drawing.Color.FromArgb(90, 160,165),
							System.Drawing.Color.FromArgb(140,0,140),
							System.Drawing.Color.FromArgb(220, 20, 60),
							System.Drawing.Color.FromArgb(0, 140,140),
							System.Drawing.Color.FromArgb(190,135,0),
							System.Drawing.Color.FromArgb(255, 0, 0),
							System.Drawing.Color.FromArgb(85, 105,40),
							System.Drawing.Color.FromArgb(255,140,0),
							System.Drawing.Color.FromArgb(75,60,140),
							System.Drawing.Color.FromArgb(0, 205,215),
							System.Drawing.Color.FromArgb(0, 0, 0),
							System.Drawing.Color.FromArgb(150,0,215),
							System.Drawing.Color.FromArgb(220,160, 220),
							System.Drawing.Color.FromArgb(255,195, 205),
							System.Drawing.Color.FromArgb(0, 0, 255),
							System.Drawing.Color.FromArgb(155,205, 50),
							System.Drawing.Color.FromArgb(0, 0, 140),
				};
				/// <summary>
				/// Shared static state, not synchronised, so concurrent callers may receive the
				/// same colour.
				/// </summary>
				static int NextIndex=0;
				#endregion

				#region 颜色属性区

				/// <summary>
				/// Alpha 0: fully transparent whatever the RGB values are.
				/// </summary>
				public static Color Transparent {
						get {
								return Color.FromArgb(0,255,255,255);
						}
				}
				/// <summary>
				/// Alpha 125 gives about half opacity over the ControlLight colour.
				/// </summary>
				public static Color SemiTransparent {
						get {
								return Color.FromArgb(125,234,241,246);
						}
				}
				public static Color ControlLightLight {
						get {
								return Color.FromArgb(255,255,255,255);
						}
				}
				public static Color ControlLight {
						get {
								return Color.FromArgb(255,234,241,246);
						}
				}
				public static Color Control {
						get {
								return Color.FromArgb(255,217,229,242);
						}
				}
				public static Color ControlDark {
						get {
								return Color.FromArgb(255,189,212,233);
						}
				}
				public static Color ControlDarkDark {
						get {
								return Color.FromArgb(255,140,177,218);
						}
				}
				public static Color InactiveBorder {
						get {
								return Color.FromArgb(255,182,183,186);
						}
				}
				public static Color ActiveBorder {
						get {
								return Color.FromArgb(255,100,100,104);
						}
				}
				public static Color Window {
						get {
								return SystemColors.Window;
						}
				}
				public static Color ControlText {
						get {
								return SystemColors.ControlText;
						}
				}
				public static Color DisabledControl {
						get {
								return SystemColors.Control;
						}
				}
				public static Color HotBadgeBack {
						get {
								return Color.FromArgb(255,132,0,0);
						}
				}
				public static Color ColdBadgeBack {
						get {
								return Color.FromArgb(255,8,28,132);
						}
				}
				public static Color DeltaBadgeBack {
						get {
								return Color.FromArgb(255,250,148,1);
						}
				}
				public static Color BadgeBorder {
						get {
								return Color.FromArgb(255,255,255,255);
						}
				}
				public static Color MarkerHightlight {
						get {
								return Color.FromArgb(255,140,177,218);
						}
				}
				public static Color MarkerGray {
						get {
								return Color.Gray;
						}
				}
				public static Color MarkerBlack {
						get {
								return Color.Black;
						}
				}
				public static Color MarkerWhite {
						get {
								return Color.White;
						}
				}
				public static Color IRImageBack {
						get {
								return Color.Black;
						}
				}
				public static Color IRImageBorder {
						get {
								return Color.White;
						}
				}
				public static Color Palette {
						get {
								return Color.Black;
						}
				}
				public static Color ImagePalette {
						get {
								return Color.White;
						}
				}
				public static Color HistogramBack {
						get {
								return Color.FromArgb(79,129,189);
						}
				}
				public static Color HistogramBorder {
						get {
								return Color.FromArgb(79,129,189);
						}
				}
				public static Color Selection {
						get {
								return Color.Black;
						}
				}
				public static Color GridColor {
						get {
								return Color.FromArgb(255,128,128,128);
						}
				}
				public static Color InactiveViewBorder {
						get {
								return Color.Black;
						}
				}
				public static Color ActiveViewBorder {
						get {
								return Color.Yellow;
						}
				}
				/// <summary>
				/// Each read advances the rotation, so reading it twice gives two different
				/// colours.
				/// </summary>
				public static Color NextColor {
						get {
								Color result=RotateColors[NextIndex];

								NextIndex=(NextIndex+1)%RotateColors.Length;
								return result;
						}
				}
				#endregion
		}
}
