/*
 * Describes one log file by its name, full path and last-modified time.
 */
using System;

namespace VELTATIA.TRS.API.Core.Models
{
    public class LogFileModel
    {
        public string Name { get; set; }
        public string FullPath { get; set; }
        public DateTime DateModified { get; set; }
    }
}
