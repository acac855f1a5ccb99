/*
 * A plain data holder with public fields and no behaviour, carrying source, destination and job
 * option values together.
 */
using System;

using VELTATIA.TRS.Job.Logic;

namespace VELTATIA.TRS.eCTD.Main.Logic
{
    public class JobOptionsMemo
    {
        public String SourceApplicationName = String.Empty;
        /// <summary>
        /// Starts at int.MaxValue rather than zero; the sequence number list and JobOptions start
        /// null.
        /// </summary>
        public int SourceSequenceNumber = int.MaxValue;

        public System.Collections.ArrayList SourceSequenceNumbers = null;
        
        public String DestinationApplicationName = String.Empty;
        public String DestinationApplicationDescription = string.Empty;
        public String DestinationSequenceNumber = string.Empty;

        public JobOptions JobOptions = null;
    }
}
