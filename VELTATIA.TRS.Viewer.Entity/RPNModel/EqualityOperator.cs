/*
 * Comparison kinds; Equal is 0, so it is the default, and NotEqual follows as 1.
 */
namespace VELTATIA.TRS.Viewer.Entity.RPNModel
{
    public enum EqualityOperator
    {
        Equal= 0,
        NotEqual
    }
}
