/*
 * Recognises which thermal image format a file holds by asking the native ObreVio peek function
 * for a numeric type id, and creates the ThermalImageFile object paired with that check. The
 * static constructor builds one shared instance, and the private constructor keeps other code from
 * making more.
 */
using System;

namespace Teltario.ObreVio
{
    public sealed class ObreVioValidator :
        Teltario.ThermalImageFile.IThermalImageFileValidator
    {
        public static ObreVioValidator Instance;
        private const string VALIDATOR_NAME = "ObreVio";
        static ObreVioValidator()
        {
            Instance = new ObreVioValidator();
        }
        private ObreVioValidator()
        {
        }

        public string Name
        {
            get
            {
                return VALIDATOR_NAME;
            }
        }

        public Teltario.ThermalImageFile.IThermalImageFile Create()
        {
            return new ThermalImageFile();
        }

        public Teltario.ThermalImageFile.FileType IsValidFile(String fileName)
        {
            int fileTypeId = 0;
            // Only a zero peek result counts as success. Any other result returns None without
            // reading fileTypeId, and ids outside 1 to 4 also give None.
            int peekResult = ObreVio.ir_file_peek_file_type(fileName, ref fileTypeId);

            if (peekResult == 0)
            {
                switch (fileTypeId)
                {
                    case 1: return Teltario.ThermalImageFile.FileType.RIT;
                    case 2: return Teltario.ThermalImageFile.FileType.IRT;
                    case 3: return Teltario.ThermalImageFile.FileType.RAW;
                    case 4: return Teltario.ThermalImageFile.FileType.PT;
                    default: return Teltario.ThermalImageFile.FileType.None;
                }
            }
            return Teltario.ThermalImageFile.FileType.None;
        }
    }
}
