/*
 * Signature of the handlers for the delta added, changed and removed events.
 */
namespace Teltario.ThermalImageFile
{
    public delegate void DeltaEventHandler(object sender, DeltaEventArgs e);
}
