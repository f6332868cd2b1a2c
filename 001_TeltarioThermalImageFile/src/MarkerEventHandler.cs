/*
 * Signature of the handlers for the marker added, changed, renamed and removed events.
 */
namespace Teltario.ThermalImageFile
{
    public delegate void MarkerEventHandler(object sender, MarkerEventArgs e);
}
