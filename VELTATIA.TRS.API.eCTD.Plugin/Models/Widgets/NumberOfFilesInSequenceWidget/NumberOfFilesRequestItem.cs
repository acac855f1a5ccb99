/*
 * DefaultValue here is metadata only: it sets nothing, so both strings stay null until they are
 * assigned.
 */
using System;
using System.ComponentModel;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models.Widgets.NumberOfFilesInSequenceWidget
{
    public class NumberOfFilesRequestItem
    {
        [DefaultValue(0)]
        public Int64 ApplicationKey { get; set; }

        [DefaultValue("")]
        public string SequenceNumber { get; set; }

        [DefaultValue("")]
        public string ApplicationName { get; set; }
    }
}
