/*
 * Shared constants: the default palette name, image display mode codes 1 to 4, and the marker name
 * that CreateDeltaParams treats as a fixed reference temperature.
 */
namespace Mivatia.AnalyzIRFileSDK
{
    public class MivatiaCommons
    {
        public const string SYS_PALETTE_IRON = "Iron";

        public const int IR_IMAGE = 1;
        public const int DC_IMAGE = 2;
        public const int PICTURE_IN_PICTURE = 3;
        public const int MIX = 4;
        public const string FIXED_TEMP_NAME = "TRef";
    }
}
