using System.Linq;
using System;
using System.Collections.Generic;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.eCTD.Core.Interface;

namespace VELTATIA.TRS.eCTD.Core.Base
{
    /// <summary>
    /// This class is responsible for returning the ValidFileSize based on varius search parameters
    /// </summary>
    public class ValidFileSizeCollection : IValidFileSizeCollection
    {
        /// <summary>
        /// Returns the number of items in the collections
        /// </summary>
        /// <returns>Count of items</returns>
        public int Count()
        {
            // A collection built from a null array reports zero rather than throwing.
            if (_validFileSizes != null)
                return _validFileSizes.Count();
            else
                return 0;
        }
        private readonly IValidFileSize[] _validFileSizes = null;
        /// <summary>
        /// Default Constructor
        /// </summary>
        /// <param name="validFileSizes">ValidFileSize objects that are read from the XML</param>
        public ValidFileSizeCollection(IValidFileSize[] validFileSizes)
        {
            // The array is stored as given, so later changes to it by the caller show up in every
            // lookup.
            _validFileSizes = validFileSizes;
        }
        /// <summary>
        /// Returns the collection of ValidFileSizes available for the incoming filetype
        /// </summary>
        /// <param name="fileType">File Type</param>
        /// <returns>returns the collection of Valid file sizes available for the incoming filetype</returns>
        public IValidFileSizeCollection GetValidFileSizes(string fileType)
        {
            // An empty or missing source gives null, not an empty collection, so callers must
            // check for null.
            if (_validFileSizes == null || _validFileSizes.Count() == 0)
            {
                return null;
            }
            else
            {
                // File types match case-insensitively. Where nothing matches, an empty collection
                // is returned, since ToArray never yields null.
                var validFileSizes = _validFileSizes.Where(t => String.Compare(t.FileType, fileType, true) == 0).ToArray();
                if (validFileSizes != null)
                {
                    return new ValidFileSizeCollection(validFileSizes);
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the valid file size based on the incoming error type
        /// </summary>
        /// <param name="errorType">Error Type</param>
        /// <returns>IValidFileSize</returns>
        public IValidFileSize GetValidFileSize(string errorType)
        {
            if (_validFileSizes == null || _validFileSizes.Count() == 0)
            {
                return null;
            }
            else
            {
                IValidFileSize validFileSize = null;
                // Matches the severity text case-insensitively and returns the first configured
                // entry, or null when none matches; later duplicates are never reached.
                validFileSize = _validFileSizes.Where(t => String.Compare(t.ErrorLevel, errorType, true) == 0).FirstOrDefault();
                return validFileSize;
            }
        }

        /// <summary>
        /// Returns the ErrorType based on the incoming validFileSize object
        /// </summary>
        /// <param name="validFileSize">IValidFileSize object</param>
        /// <returns>Error Type</returns>
        public ErrorType GetErrorType(IValidFileSize validFileSize)
        {
            // ERROR is the fallback whenever the level text cannot be parsed.
            ErrorType errorType = ErrorType.ERROR;
            try
            {
                // Parsing ignores case, so "warning" and "WARNING" map to the same value. A null
                // argument or a null or unknown level throws, and the exception is swallowed
                // below, leaving ERROR.
                errorType = (ErrorType)(Enum.Parse(typeof(ErrorType), validFileSize.ErrorLevel, true));
            }
            catch
            {

            }
            return errorType;
        }

        /// <summary>
        /// Returns the collection of ValidFileSizes available for the incoming filetype
        /// </summary>
        /// <param name="fileType">File Type</param>
        /// <param name="logMessage">Log Message</param>
        /// <returns>returns the collection of Valid file sizes available for the incoming filetype</returns>
        public IList<IValidFileSize> GetValidFileSizes(string fileType, string logMessage)
        {
            if (_validFileSizes == null || _validFileSizes.Count() == 0)
            {
                return null;
            }
            else
            {
                // Unlike the single-argument overload, the file type is lowered on both sides and
                // the log message must match exactly, including case. A null FileType on an item
                // or a null fileType argument throws here.
                return _validFileSizes.Where(item => item.FileType.ToLower() == fileType.ToLower() && item.LogMessage == logMessage).ToList();
            }
        }
    }
}
