/*
 * Property is 0 and Operator is 1, so a default TokenType is Property.
 */
namespace VELTATIA.TRS.Viewer.Entity.RPNModel
{
    public enum TokenType
    {
        Property = 0,
        Operator
    }
}
