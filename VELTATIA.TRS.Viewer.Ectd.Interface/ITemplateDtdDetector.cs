/*
 * Reads a DTD version and a submission name from a source.
 */
using System;
using log4net;

namespace VELTATIA.TRS.Viewer.Ectd.Interface
{
    public interface ITemplateDtdDetector
    {
        string GetDtdVersion(object source);
        string GetSubmissionName(object source);
    }
}
