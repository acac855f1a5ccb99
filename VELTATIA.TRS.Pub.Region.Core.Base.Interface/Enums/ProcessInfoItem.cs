/*
 * Names the items of process information: thread count, source file, method, line, column, time
 * stamp and time difference.
 */
namespace VELTATIA.TRS.Pub.Region.Core.Base.Interface.Enums
{
    /// <summary>
    /// Summary description for ProcessInfoItem.
    /// </summary>
    public enum ProcessInfoItem
    {
        ThreadCount,
        FileName,
        MethodName,
        LineNumber,
        ColumnNumber,
        TimeStamp,
        TimeDifference,
        /// <summary>
        /// The names from here on are aliases, sharing the values of earlier members.
        /// </summary>
        FileColumnNumber = ColumnNumber,
        FileLineNumber = LineNumber,
        FunctionName = MethodName,
        Time = TimeStamp,
        TimeSinceLastLog = TimeDifference
    }
}
