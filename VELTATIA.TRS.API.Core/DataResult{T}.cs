namespace VELTATIA.TRS.API.Core
{
    /// <summary>
    /// Wraps a single value so the client always receives an object, even for a plain string.
    /// </summary>
    public class DataResult<T>
    {
        public T Data { get; set; }

        public DataResult(T data)
        {
            Data = data;
        }
    }
}
