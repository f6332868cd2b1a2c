/*
 * Plugs this SDK into the Teltario thermal image file framework as a validator. One shared
 * instance, built by the static constructor, reports the name "AnalyzIRFileSDK" and creates
 * AnalyzeIRImageSDK file objects. It classifies a path by trying to open it with a JPGIRFileSDK
 * probe: a successful open means JPG, and anything else means none.
 */
using System.IO;
using Teltario.ThermalImageFile;

namespace Mivatia.AnalyzIRFileSDK
{
    public sealed class AnalyzIRFileSDKValidator : IThermalImageFileValidator
    {
        /// <summary>
        /// Public writable field, set by the static constructor before the class is first used.
        /// </summary>
        public static AnalyzIRFileSDKValidator Instance;

        const string VALIDATOR_NAME = "AnalyzIRFileSDK";

        static AnalyzIRFileSDKValidator()
        {
            Instance = new AnalyzIRFileSDKValidator();
        }

        private AnalyzIRFileSDKValidator()
        {
        }

        public string Name
        {
            get{return VALIDATOR_NAME;}
        }

        public IThermalImageFile Create()
        {
            return new AnalyzeIRImageSDK();
        }

        public Teltario.ThermalImageFile.FileType IsValidFile(string fileName)
        {
            return PeekFileType(fileName);
        }

        // Return fileType
        private Teltario.ThermalImageFile.FileType PeekFileType(string fileName)
        {
            Teltario.ThermalImageFile.FileType fileType = Teltario.ThermalImageFile.FileType.FILE_TYPE_NONE;
            JPGIRFileSDK file = new JPGIRFileSDK(MivatiaFileCreateMode.LUT);
            // Any exception thrown while opening is turned into FILE_TYPE_NONE and does not
            // propagate to the caller.
            try
            {
                if (file.Open(fileName, FileMode.Open))
                    fileType = Teltario.ThermalImageFile.FileType.FILE_TYPE_JPG;
                else
                    fileType = Teltario.ThermalImageFile.FileType.FILE_TYPE_NONE;
            }
            catch
            {
                fileType = Teltario.ThermalImageFile.FileType.FILE_TYPE_NONE;
            }
            finally
            {
                // Close runs whether Open succeeded, returned false or threw, so the probe is
                // closed on every path.
                file.Close();
            }
            return fileType;
        }
    }
}
