namespace Teltario.ThermalImageFile
{
    /// <summary>
    /// Sound recorded with the shot.
    /// </summary>
    public class AudioAnnotation
    {
        public AudioAnnotation(bool exist, AudioType type, byte[] data)
        {
            Exist = exist;
            Type = type;
            Data = data;
        }

        public bool Exist { get; private set; }

        public AudioType Type { get; private set; }

        /// <summary>
        /// Encoded sound, as stored in the file.
        /// </summary>
        public byte[] Data { get; private set; }
    }
}
