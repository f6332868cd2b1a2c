namespace NORVAVAN.FACamera
{
    /// <summary>
    /// Namespace of the factory-calibration camera code; NORVAVANNet2RIRCamera imports it but
    /// uses nothing from it yet.
    /// </summary>
    internal static class FACamera
    {
    }
}
