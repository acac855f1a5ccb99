namespace VELTATIA.TRS.Viewer.Entity.RPNModel
{
    /// <summary>
    /// Logic constraint of formula
    /// </summary>
    public static class FormulaLogic
    {
        /// <summary>
        /// AND logic
        /// </summary>
        public const string AND = "and";

        /// <summary>
        /// OR logic
        /// </summary>
        public const string OR = "or";

        /// <summary>
        /// NONE logic
        /// </summary>
        public const string NONE = "none"; 
    }
}
