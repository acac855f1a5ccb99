/*
 * Writes rows of diagnostic values, either as CSV to a file or as one debug line to a log4net
 * logger. Each LogicalItem in the collection names a column. InitializeLogger turns each item's
 * Value into a Tag: a Process property, a ProcessInfoItem, or nothing. The logging methods walk
 * the items in order and read each Tag to fetch a value, filling untagged columns from the
 * caller's strings. The CSV file is opened on the first LogCSV call with a header row of item
 * names and stays open until Finish or Dispose.
 */
using System;
using System.Reflection;
using System.Diagnostics;
using System.Text;
using System.IO;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface.Enums;
using log4net;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Diagnostic
{
    public class ProcessInfoLogger : IDisposable
    {
        /// <summary>
        /// The path given at construction; when _replaceFile is false it is only the starting name
        /// used to search for a free file.
        /// </summary>
        private string _pathToLog = null;
        /// <summary>
        /// True lets CreateCSVFileStream overwrite the file at _pathToLog; false makes it choose a
        /// numbered name instead.
        /// </summary>
        private Boolean _replaceFile = true;

        /// <summary>
        /// Time of the previous TimeSinceLastLog read; MinValue means none has happened yet, and
        /// the value is shared by every such item in the collection.
        /// </summary>
        private DateTime _lastLogTime = DateTime.MinValue;
        private LogicalItemCollection _itemsToLog = null;

        /// <summary>
        /// Null until the first LogCSV call and again after Finish; a non-null stream means the
        /// header row has already been written.
        /// </summary>
        public FileStream FileStream { get; private set; } = null;

        /// <summary>
        /// Captured once per logger; readers call Refresh before reading so values reflect the
        /// current state rather than an old snapshot.
        /// </summary>
        public Process CurrentProcess { get; } = Process.GetCurrentProcess();

        #region Constructors

        public ProcessInfoLogger(LogicalItemCollection itemsToLog, string pathToLog)
        {
            InitializeLogger(itemsToLog, pathToLog);
        }

        public ProcessInfoLogger(LogicalItemCollection itemsToLog, string pathToLog, bool replaceFileIfFound)
        {
            _replaceFile = replaceFileIfFound;
            InitializeLogger(itemsToLog, pathToLog);
        }
        #endregion

        #region Private And Protected Methods
        /// <summary>
        /// Items with a null Value keep whatever Tag they already have, and only a null Tag makes
        /// GetValueAtIndex take a caller string. An unknown property name or any other Value type
        /// throws ArgumentException partway through, with earlier items already tagged.
        /// </summary>
        private void InitializeLogger(LogicalItemCollection itemsToLog, string pathToLog)
        {
            _pathToLog = pathToLog;
            _itemsToLog = itemsToLog;

            Type processType = CurrentProcess.GetType();

            //If the value is specified as a string, attempt to find it on the System.Diagnostics.Process class, else provide a null value
            //If the value is of type ProcessInfoLoggerSpecialItem, leave the value as it is for operational handling later
            foreach (LogicalItem item in _itemsToLog)
            {
                if (item.Value != null)
                {
                    if (item.Value is string)
                    {
                        // GetProperty matches the public property name exactly and
                        // case-sensitively, so "WorkingSet64" resolves while "workingset64"
                        // reaches the throw below.
                        PropertyInfo prop = processType.GetProperty(item.Value.ToString());

                        if (prop == null)
                            throw new ArgumentException("One of the values specifying a propery name in the items to log was not a valid property for the System.Diagnotsitcs.Process class.  Please ensure that the Value item of each LogicalItem contains either null ( for a value to be specified later ), or a string that exactly matches a value System.Diagnostics.Process property");
                        item.Tag = prop;
                    }
                    else if (item.Value is ProcessInfoItem)
                        item.Tag = item.Value;
                    else
                    {
                        throw new ArgumentException("The value of each logical item must be either a string, a ProcessInfoLoggerSpecialItem, or null.");
                    }
                }
            }
        }
        #endregion

        #region Members

        public LogicalItemCollection LogItems
        {
            get { return _itemsToLog; }
            // Setting the collection resolves every Tag again against the same path; a file that
            // is already open keeps the header it was created with.
            set
            {
                _itemsToLog = value;
                InitializeLogger(_itemsToLog, _pathToLog);
            }
        }

        #region LoggingMethods

        public void LogXML(params string[] values)
        {
            throw new NotImplementedException("This method has yet to be implemented");
        }
        private void CreateCSVFileStream()
        {
            string path = _pathToLog;

            // If report.csv exists, the loop tries report_0.csv, then report_1.csv and so on until
            // a name is free.
            if (!_replaceFile)
            {
                int i = 0;
                string dirName = Path.GetDirectoryName(path);
                string fileName = Path.GetFileNameWithoutExtension(path);
                string ext = Path.GetExtension(path);

                //Attempt to find a file name that is not used
                while (File.Exists(path))
                {
                    string newFile = fileName + "_" + i;
                    path = Path.Combine(dirName, newFile + ext);
                    i++;
                }
            }
            // FileMode.Create overwrites any file at the chosen path, which is how a true
            // _replaceFile replaces an existing log.
            FileStream = new FileStream(path, FileMode.Create);

            // Header row: each item name is quoted with inner quotes doubled, names are separated
            // by commas, and the row ends with CRLF.
            for (int x = 0; x < _itemsToLog.Count; x++)
            {
                ILogicalItem item = _itemsToLog[x];

                byte[] buffer = GetFormattedBytes(item.Name);

                WriteDoubleQuote();
                FileStream.Write(buffer, 0, buffer.Length);
                WriteDoubleQuote();

                if (x != _itemsToLog.Count - 1)
                    WriteComma();
                else
                {
                    WriteCarriageReturn();
                    WriteLineFeed();
                }
            }
        }

        private void WriteDoubleQuote()
        {
            FileStream.Write(Encoding.ASCII.GetBytes("\""), 0, 1);
        }
        private void WriteCarriageReturn()
        {
            FileStream.Write(Encoding.ASCII.GetBytes("\r"), 0, 1);
        }
        private void WriteLineFeed()
        {
            FileStream.Write(Encoding.ASCII.GetBytes("\n"), 0, 1);
        }
        private void WriteComma()
        {
            FileStream.Write(Encoding.ASCII.GetBytes(","), 0, 1);
        }

        /// <summary>
        /// Builds "Name: value | " for each item in collection order and sends the whole line to
        /// logger.Debug; numUpStack means the same as in LogCSV.
        /// </summary>
        public void LogILog(ILog logger, int numUpStack, params string[] values)
        {
            int curValuesIndex = 0;
            StringBuilder sb = new StringBuilder();
            for (int x = 0; x < _itemsToLog.Count; x++)
            {
                ILogicalItem item = _itemsToLog[x];

                object curValue = GetValueAtIndex(item, 3 + numUpStack, ref curValuesIndex, values);
                sb.Append(item.Name);
                sb.Append(": ");
                sb.Append(curValue.ToString());
                sb.Append(" | ");
            }

            logger.Debug(sb.ToString());
        }

        /// <summary>
        /// Writes one quoted CSV row and flushes after each row, so the file can be read while
        /// logging continues; after Finish, the next call opens a file again and writes a new
        /// header.
        /// </summary>
        public void LogCSV(int numUpStack, params string[] values)
        {
            if (FileStream == null)
            {
                CreateCSVFileStream();
            }

            int curValuesIndex = 0;
            StringBuilder sb = new StringBuilder();
            for (int x = 0; x < _itemsToLog.Count; x++)
            {
                ILogicalItem item = _itemsToLog[x];

                // The 3 skips GetProcessLoggerItemValue, GetValueAtIndex and this method, so with
                // numUpStack 0 the stack-based items describe the method that called LogCSV, and
                // each extra level moves one caller further out.
                object curValue = GetValueAtIndex(item, 3 + numUpStack, ref curValuesIndex, values);

                sb.Append("\"");
                sb.Append(curValue.ToString());
                sb.Append("\"");

                byte[] buffer = GetFormattedBytes(curValue);

                WriteDoubleQuote();
                FileStream.Write(buffer, 0, buffer.Length);
                WriteDoubleQuote();

                if (x < _itemsToLog.Count - 1)
                {
                    WriteComma();
                    sb.Append(",");
                }
                else
                {
                    WriteCarriageReturn();
                    WriteLineFeed();
                    sb.Append("\r");
                    sb.Append("\n");
                }
            }
            FileStream.Flush();
        }
        #endregion

        /// <summary>
        /// Only untagged items consume strings, in order: with items [Time, untagged, untagged] and
        /// values ["a","b"], the row gets the time, then "a", then "b". Too few strings throws
        /// partway through a row, after earlier cells may already be written; extra strings are
        /// ignored.
        /// </summary>
        private object GetValueAtIndex(ILogicalItem item, int numUpStack, ref int curValuesIndex, string[] values)
        {
            object curValue = null;

            if (item.Tag == null)
            {
                if (curValuesIndex < values.Length)
                {
                    curValue = values[curValuesIndex];
                    curValuesIndex++;
                }
                else
                {
                    throw new ArgumentException("Not enough string values passed in to function to log.");
                }
            }
            else if (item.Tag is PropertyInfo)
            {
                CurrentProcess.Refresh();
                curValue = (item.Tag as PropertyInfo).GetValue(CurrentProcess, new object[] { });
            }
            else if (item.Tag is ProcessInfoItem)
            {
                curValue = GetProcessLoggerItemValue((ProcessInfoItem)item.Tag, numUpStack);
            }

            // Null results become an empty string so callers can always call ToString on the
            // result.
            if (curValue == null)
                curValue = string.Empty;

            return curValue;
        }

        /// <summary>
        /// Doubles embedded quotes for CSV escaping, so a"b becomes a""b before ASCII encoding.
        /// </summary>
        private byte[] GetFormattedBytes(object val)
        {
            //Double the existing quotes
            return Encoding.ASCII.GetBytes(val.ToString().Replace("\"", "\"\""));
        }

        /// <summary>
        /// The StackTrace is built here, so frame 0 is this method and stackFrameIndex counts
        /// outward from it.
        /// </summary>
        private object GetProcessLoggerItemValue(ProcessInfoItem item, int stackFrameIndex)
        {
            switch (item)
            {
                case ProcessInfoItem.FileColumnNumber:
                    StackTrace t = new StackTrace(true);
                    StackFrame framet = t.GetFrame(stackFrameIndex);
                    return framet.GetFileColumnNumber();
                case ProcessInfoItem.FileName:
                    StackTrace t1 = new StackTrace(true);
                    StackFrame framet1 = t1.GetFrame(stackFrameIndex);
                    return framet1.GetFileName();
                case ProcessInfoItem.FileLineNumber:

                    StackTrace t2 = new StackTrace(true);
                    StackFrame framet2 = t2.GetFrame(stackFrameIndex);
                    return framet2.GetFileLineNumber();
                case ProcessInfoItem.FunctionName:
                    StackTrace t3 = new StackTrace(true);
                    StackFrame framet3 = t3.GetFrame(stackFrameIndex);
                    return framet3.GetMethod().Name;
                case ProcessInfoItem.ThreadCount:
                    CurrentProcess.Refresh();
                    return CurrentProcess.Threads.Count;
                case ProcessInfoItem.Time:
                    return DateTime.Now.ToString();
                // The first read returns "First Run". Later reads return the elapsed TimeSpan text
                // plus its milliseconds part, so 1.5 s gives "00:00:01.5000000 500". Every read
                // resets the stored time.
                case ProcessInfoItem.TimeSinceLastLog:
                    if (_lastLogTime == DateTime.MinValue)
                    {
                        _lastLogTime = DateTime.Now;
                        return "First Run";
                    }
                    TimeSpan ts = DateTime.Now - _lastLogTime;
                    _lastLogTime = DateTime.Now;
                    //return the time since last log ( in a string format ), concatenated with the milliseconds component of that time
                    return string.Format("{0} {1}", ts.ToString(), ts.Milliseconds);
                // Enum values without a case are logged as empty text.
                default:
                    return string.Empty;
            }
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Flushes, closes and clears FileStream, so a later LogCSV starts a file again with a new
        /// header; when no file is open, it does nothing.
        /// </summary>
        public void Finish()
        {
            if (FileStream != null)
            {
                FileStream.Flush();
                FileStream.Close();
                FileStream = null;
            }
        }

        public void Dispose()
        {
            Finish();
        }

        #endregion
    }
}
