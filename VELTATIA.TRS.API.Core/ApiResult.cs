namespace VELTATIA.TRS.API.Core
{
    /// <summary>
    /// A JSON result that carries one value, such as the reason a request was refused.
    /// </summary>
    public class ApiResult<T>
    {
        public T Result { get; set; }

        public ApiResult(T result)
        {
            Result = result;
        }
    }
}
