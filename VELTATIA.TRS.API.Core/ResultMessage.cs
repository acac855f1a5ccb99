namespace VELTATIA.TRS.API.Core
{
    /// <summary>
    /// The JSON body of a failed request: the message the client shows, such as the error id to
    /// look up in the server log.
    /// </summary>
    public class ResultMessage<T>
    {
        public T Message { get; set; }

        public ResultMessage(T message)
        {
            Message = message;
        }
    }
}
