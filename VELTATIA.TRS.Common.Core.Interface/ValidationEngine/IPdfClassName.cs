/*
 * Settings for PDF checks: three on/off checks, lists of excluded sections and document types, and
 * a Value string.
 */
using System.Collections.Generic;

namespace VELTATIA.TRS.Common.Core.Interface.ValidationEngine
{
    public interface IPdfClassName
    {
        bool ForeignLanguageCheck { get; set; }
        bool NodeInRangeCheck { get; set; }
        bool ApplicationFormCheck { get; set; }
        IList<string> ExcludedSections{get; set;}
        IList<string> ExcludedDocumentTypes { get; set; }
        string Value { get; set; }
    }
}
