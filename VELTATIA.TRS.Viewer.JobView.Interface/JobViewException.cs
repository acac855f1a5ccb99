using System;

namespace VELTATIA.TRS.Viewer.JobView.Interface
{
    /// <summary>
    /// A job view failure the front end can tell apart by its code (for example
    /// "JobView.Export.LimitedRecord").
    /// </summary>
    [Serializable]
    public class JobViewException : Exception
    {
        public string ExceptionCode { get; }

        public JobViewException(string exceptionCode, string message) : base(message)
        {
            ExceptionCode = exceptionCode;
        }
    }
}
