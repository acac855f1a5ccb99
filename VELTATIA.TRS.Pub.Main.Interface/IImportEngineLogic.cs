/*
 * Contract for the engine that imports a publication from a DMS file. It extends
 * IWorkerProcessHelper and pairs with IImportIxp3Logic. Each of the two exposes the other through
 * a property, so they reference each other both ways. Its members cover region and version checks,
 * building node titles, numbers and nodes, remapping reference keys, importing tables and
 * reporting status.
 */
using System;
using System.Xml;
using VELTATIA.TRS.Common.Core.Interface;
using System.IO;
using System.Data;
using VELTATIA.TRS.Pub.Framework.Interface.Enums;
using VELTATIA.TRS.WCF.DMS.Domain;
using System.Linq;
using VELTATIA.TRS.Common.Data.Interface.Enums;

namespace VELTATIA.TRS.Pub.Main.Interface
{
    public interface IImportEngineLogic : IWorkerProcessHelper
    {
        IImportIxp3Logic ImportIxp3Logic { get; }

        IServiceHelper ServiceHelper { get; }

        /// <summary>
        /// The publication is passed by ref, so an implementation may replace the caller's
        /// reference, not only change the object.
        /// </summary>
        void SetPublicationRegion(ImportType importType, DmsFile dmsFile, ref IPublication publication);

        /// <summary>
        /// The return value says whether the region and version are supported. Both are out
        /// parameters, so the language requires them to be assigned on every normal return,
        /// whatever the result.
        /// </summary>
        bool CheckRegionVersionSupported(ImportType importType, DmsFile dmsFile, out string region, out string version);

        string XmlDecode(string input);

        ImportType GetImportType(DmsFile dmsFile, IPublication publication);

        void CreatePublicationType(IPublication publication, Pub.Framework.Interface.IStandardDoc standardDoc);

        IPubNode CreatePubNode(XmlNode childNode, Pub.Framework.Interface.IIxp3Common ixp3Common, IPublication publication);

        string GetNodeTitle(XmlNode xmlNode, string outlineTitle, bool usePdfTitles, string docTitle);

        string GetNodeNumber(XmlNode xmlNode, string docNodeNumber, bool inheritParentNodeNumber);

        long GetNewReferenceObjectKey(long key, TableType type, IPublication publication);

        void ImportTablesForImportedPublication(IPublication publication);

        void UpdateStatus(string msg, MessageSeverity severity);
    }
}
