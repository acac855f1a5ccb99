/*
 * Extends the general configuration settings for PDF validation with a list of file paths. The
 * property is read-only, but the List it returns is itself a mutable List<string>.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Job.Interface;
using VELTATIA.TRS.eCTD.Core.Interface;

namespace VELTATIA.TRS.eCTD.Core.Interface.PdfValidation
{
    public interface IConfigurationSettings : VELTATIA.TRS.eCTD.Core.Interface.IConfigurationSettings
    {
        global::System.Collections.Generic.List<string> FilePaths { get; }
    }
}
