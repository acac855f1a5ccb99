using System;
using System.Xml;
using VELTATIA.TRS.Common.Core.Interface;
using System.IO;
using System.Data;
using VELTATIA.TRS.Pub.Framework.Interface.Enums;
using VELTATIA.TRS.WCF.DMS.Domain;
using System.Linq;

namespace VELTATIA.TRS.Pub.Main.Interface
{
    public interface IImportEngineLogic : IWorkerProcessHelper
    {
        IImportIxp3Logic ImportIxp3Logic { get; }

        IServiceHelper ServiceHelper { get; }

        void SetPublicationRegion(ImportType importType, DmsFile dmsFile, ref IPublication publication);

        bool CheckRegionVersionSupported(ImportType importType, DmsFile dmsFile, out string region, out string version);

        string XmlDecode(string input);
    }
}
