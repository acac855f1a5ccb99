namespace VELTATIA.TRS.API.Core.Models
{
    /// <summary>
    /// A named filter expression.
    /// </summary>
    public class DmsFilterModel
    {
        public string FilterName { get; set; }
        public string FilterExpression { get; set; }
    }
}
