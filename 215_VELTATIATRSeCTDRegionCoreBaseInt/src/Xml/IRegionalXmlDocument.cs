using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using System.Collections.Generic;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Interface.Xml
{
    public interface IRegionalXmlDocument : VELTATIA.TRS.eCTD.Core.Interface.Xml.IRegionalXmlDocument
    {
        bool IsExistElement(string xpath);
        string eSubmissionIdentifierXPath { get; }
        string SequenceTypeXPath { get; }
        string RegulatoryActivityLeadXPath { get; }
        string SequenceDescriptionXPath { get; }
        string RelatedSequenceNumberXPath { get; }
        string LicenseeXPath { get; }
        string InnXPath { get; }
        string ProductNameXPath { get; }
        string eSubmissionIdentifier { get; }
        string SequenceType { get; }
        string RegulatoryActivityLead { get; }
        string SequenceNumber { get; }
        string SequenceDescription { get; }
        string RelatedSequenceNumber { get; }
        string Licensee { get; }
        IEnumerable<string> INNs { get; }
        IEnumerable<string> ProductNames { get; }
    }
}
