namespace VELTATIA.TRS.API.Core
{
    /// <summary>
    /// The outcome of a DMS call and the data it gave back; the data is set even when the call
    /// failed, so the client checks Result first.
    /// </summary>
    public class DataResult<TResult, TData>
    {
        public TResult Result { get; set; }

        public TData Data { get; set; }

        public DataResult(TResult result, TData data)
        {
            Result = result;
            Data = data;
        }
    }
}
