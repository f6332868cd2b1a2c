/*
 * The four arithmetic operation codes, numbered from one, so zero names no member.
 */
namespace Teltario.Common
{
    public enum MathOperation
    {
        Add = 1,
        Subtract = 2,
        Multiply = 3,
        Divide = 4
    }
}
