namespace VELTATIA.TRS.Viewer.DataAccess.Interface
{
    /// <summary>A positional query parameter: the value goes to the next "?" of the SQL text.</summary>
    public class DbParameter
    {
        public string Name { get; set; }

        public object Value { get; set; }
    }
}
