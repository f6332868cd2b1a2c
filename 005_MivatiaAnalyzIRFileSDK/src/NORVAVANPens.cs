/*
 * Hands out GDI+ pens for drawing, each built from the matching NORVAVANColors value. Every getter
 * creates a new Pen on each access, so repeated reads return distinct objects and each caller
 * owns, and should dispose, the pen it gets.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Mivatia.AnalyzIRFileSDK
{
    public class NORVAVANPens
    {
        /// <summary>
        /// Pen(Color) draws with a width of one unit.
        /// </summary>
        public static Pen ControlLightLight
        {
            get { return new Pen(NORVAVANColors.ControlLightLight); }
        }
        public static Pen ControlLight
        {
            get { return new Pen(NORVAVANColors.ControlLight); }
        }
        public static Pen Control
        {
            get { return new Pen(NORVAVANColors.Control); }
        }
        public static Pen ControlDark
        {
            get { return new Pen(NORVAVANColors.ControlDark); }
        }
        public static Pen ControlDarkDark
        {
            get { return new Pen(NORVAVANColors.ControlDarkDark); }
        }
        public static Pen InactiveBorder
        {
            get { return new Pen(NORVAVANColors.InactiveBorder); }
        }
        public static Pen ActiveBorder
        {
            get { return new Pen(NORVAVANColors.ActiveBorder); }
        }
        public static Pen ControlText
        {
            get { return new Pen(NORVAVANColors.ControlText); }
        }
        public static Pen BadgeBorder
        {
            get { return new Pen(NORVAVANColors.BadgeBorder); }
        }
        public static Pen MarkerHightlight
        {
            get { return new Pen(NORVAVANColors.MarkerHightlight); }
        }
        public static Pen IRImageBorder
        {
            get { return new Pen(NORVAVANColors.IRImageBorder); }
        }
        public static Pen Palette
        {
            get { return new Pen(NORVAVANColors.Palette); }
        }
        public static Pen ImagePalette
        {
            	get { return new Pen(NORVAVANColors.ImagePalette); }
        }
        public static Pen HistogramBorder
        {
            get { return new Pen(NORVAVANColors.HistogramBorder); }
        }

        /// <summary>
        /// The selection and grid pens draw dashed lines. The dash style is set on each newly
        /// created pen, so changing it on one pen affects no other.
        /// </summary>
        public static Pen Selection
        {
            get { return new Pen(NORVAVANColors.Selection) { DashStyle = DashStyle.Dash }; }
        }
        public static Pen GridPen
        {
            get { return new Pen(NORVAVANColors.GridColor) { DashStyle = DashStyle.Dash }; }
        }


        /// <summary>
        /// The black and gray marker pens are three units wide, while MarkerWhite is one unit wide.
        /// </summary>
        public static Pen MarkerBlack
        {
            get { return new Pen(NORVAVANColors.MarkerBlack, 3); }
        }
        public static Pen MarkerGray
        {
            get { return new Pen(NORVAVANColors.MarkerGray, 3); }
        }
        public static Pen MarkerWhite
        {
            get { return new Pen(NORVAVANColors.MarkerWhite, 1); }
        }

        public static Pen InactiveViewBorder
        {
            get { return new Pen(NORVAVANColors.InactiveViewBorder); }
        }
        public static Pen ActiveViewBorder
        {
            get { return new Pen(NORVAVANColors.ActiveViewBorder); }
        }
    }
}
