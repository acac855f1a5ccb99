namespace VELTATIA.TRS.API.Core.Models
{
    /// <summary>
    /// Wraps a single value so the client receives an object ({"value": ...}), even for a plain
    /// string.
    /// </summary>
    public class ValueResponse<T>
    {
        public T Value { get; set; }

        public ValueResponse(T value)
        {
            Value = value;
        }
    }
}
