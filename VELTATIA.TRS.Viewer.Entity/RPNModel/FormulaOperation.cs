/*
 * Lowercase words naming the equals and not-equals comparisons in formula text.
 */
namespace VELTATIA.TRS.Viewer.Entity.RPNModel
{
    public static class FormulaOperation
    {
        public const string EQUAL = "equals";
        public const string NOT_EQUAL = "notequals";
    }
}
