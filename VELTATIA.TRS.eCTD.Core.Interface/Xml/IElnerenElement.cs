using System.Collections.Generic;
using VELTATIA.TRS.Common.ELNEREN.Base.Interface;

namespace VELTATIA.TRS.eCTD.Core.Interface.Xml
{
    /// <summary>
    /// The study element of an ELNEREN XML document.
    /// </summary>
    public interface IElnerenElement
    {
        IElnerenXmlDocument XmlDocument { get; }
        string InnerTitle { get; }
        string StudyId { get; }
        string Version { get; }
        IEnumerable<IElnerenCategory> Categories { get; }
        IEnumerable<IDocContentElement> DocContentElements { get; }
    }
}
