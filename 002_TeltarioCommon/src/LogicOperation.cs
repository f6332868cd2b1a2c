/*
 * Logic operation codes, where None is zero and so is the default value.
 */
namespace Teltario.Common
{
    public enum LogicOperation
    {
        None = 0,
        And = 1,
        Or = 2,
        Not = 3
    }
}
