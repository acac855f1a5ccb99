/*
 * And is 0, Or is 1 and None is 2 by position, so an unset field reads as And.
 */
namespace VELTATIA.TRS.Viewer.Entity.RPNModel
{
    public enum LogicOperatorType
    {
        And = 0,
        Or,
        None
    }
}
