/*
 * Extends the core index XML document with ICH metadata. Substances, products, Appendix 3.2.A
 * entries, indications and novel excipients are exposed as enumerables, and the ICH type can be
 * set.
 */
using System.Collections.Generic;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.ICH.Base.Interface;
using VELTATIA.TRS.Common.Logging.Interface;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.ELNEREN.Package.Interface;
using VELTATIA.TRS.eCTD.Agent.Interface;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using IProduct = VELTATIA.TRS.Common.ICH.Base.Interface.IProduct;

namespace VELTATIA.TRS.eCTD.ICH.Base.Interface.Xml
{
    public interface IIchIndexXmlDocument : VELTATIA.TRS.eCTD.Core.Interface.Xml.IIndexXmlDocument
    {
        /// <summary>
        /// Returns nothing, so any problem it finds must be reported through side effects rather
        /// than a result.
        /// </summary>
        void CheckIchMetadataCombination();
        IEnumerable<ISubstance> Substances { get; }
        IEnumerable<IProduct> Products { get; }
        IEnumerable<IAppendix32A> Appendix32As { get; }
        IEnumerable<IIndication> Indications { get; }
        IEnumerable<INovelExcipient> NovelExcipients { get; }
        string TypeICH { get; set; }
        /// <summary>
        /// Takes an element of this document and returns the related life-cycle element, also as an
        /// IXmlElement.
        /// </summary>
        IXmlElement GetLifeCycleElement(IXmlElement element);
    }
}
