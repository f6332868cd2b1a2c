/*
 * Distance units, Meters and Feet, numbered from one rather than zero.
 */
namespace Teltario.Common
{
    public enum DistanceUnit
    {
        Meters = 1,
        Feet = 2
    }
}
