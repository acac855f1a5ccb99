namespace VELTATIA.TRS.Viewer.Entity.RPNModel
{
    /// <summary>
    /// Supporting types for building expressions
    /// </summary>
    public enum TermType
    {
        /// <summary>
        /// Implicit values run from 0 in this order; reordering changes any stored or compared
        /// numbers.
        /// </summary>
        OpenParenthesis = 0,
        CloseParenthesis,
        Field,
        Constant,
        Operator,
        Noop
    }
}
