namespace VELTATIA.TRS.Common.Win.Logic
{
    /// <summary>
    /// Wraps a single value so it is sent as an object with a Value member rather than a bare value.
    /// </summary>
    public class ValueWrapper<T>
    {
        public ValueWrapper(T value)
        {
            Value = value;
        }

        public T Value { get; }
    }
}
