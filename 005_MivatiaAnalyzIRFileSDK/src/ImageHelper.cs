using System.Drawing;
using System.Drawing.Imaging;


namespace Mivatia.AnalyzIRFileSDK {
		public static class ImageHelper {
				#region 方法

				/// <summary>
				/// targetRectangle is relative (0..1 of the image size). The source bitmap is
				/// disposed on return, so callers must not use it afterwards. Example: X=0.25 on a
				/// 640 px image starts the clip at pixel 160.
				/// </summary>
				public static Bitmap ClipImage(Bitmap visualImage,RectangleF targetRectangle) {
						using (visualImage) {
								//根据相对位置,计算绝对位置
								Rectangle absTargetRectangle=new Rectangle((int)(targetRectangle.X*visualImage.Width),(int)(targetRectangle.Y*visualImage.Height),(int)(targetRectangle.Width*visualImage.Width),(int)(targetRectangle.Height*visualImage.Height));

								//获取图像左上角和右下角点的坐标
								int destX=absTargetRectangle.X;
								int destY=absTargetRectangle.Y;
								int destEndX=absTargetRectangle.X+absTargetRectangle.Width;
								int destEndY=absTargetRectangle.Y+absTargetRectangle.Height;

								int destWidth=(destEndX-destX);
								int destHeight=(destEndY-destY);

								Bitmap result=new Bitmap(destWidth,destHeight);                          //结果图像

								using (Graphics g =Graphics.FromImage(result)) {
										//截取图像(destination,sourceregion)
										g.DrawImage(visualImage,new Rectangle(0,0,destWidth,destHeight),new Rectangle(destX,destY,destWidth,destHeight),GraphicsUnit.Pixel);
								}

								return result;
						}
				}
				/// <summary>
				/// Draws the foreground stretched over the whole background. The background is
				/// changed in place and returned, not copied.
				/// </summary>
				public static System.Drawing.Image MergeImage(System.Drawing.Image imgBackgroud,System.Drawing.Image imgForegroud) {
						using (Graphics g =Graphics.FromImage(imgBackgroud)) {
								//把前景和后景合并
								g.DrawImage(imgForegroud,new Rectangle(0,0,imgBackgroud.Width,imgBackgroud.Height),new Rectangle(0,0,imgForegroud.Width,imgForegroud.Height),GraphicsUnit.Pixel);
						}
						return imgBackgroud;
				}

				#endregion
		}
}
