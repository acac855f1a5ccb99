/*
 * Contract for importing from IXP3 XML. It reaches the import engine through ImportEngineLogic and
 * builds its reader through the CreateIxp3Common factory. It also reads the region, version and
 * output type from a DMS file.
 */
using System;
using System.Linq;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Pub.Framework.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using System.Xml;

namespace VELTATIA.TRS.Pub.Main.Interface
{
    public interface IImportIxp3Logic
    {
        IServiceHelper ServiceHelper { get; }

        IImportEngineLogic ImportEngineLogic { get; }
        /// <summary>
        /// Builds the IXP3 reader of a standard document, its XML and the publication it fills.
        /// </summary>
        Func<IStandardDoc, XmlDocument, IPublication, IIxp3Common> CreateIxp3Common { get; }

        /// <summary>
        /// The bool reports success, and errorString is an out parameter, so it always holds a
        /// value after a normal return.
        /// </summary>
        bool ImportPublication(XmlDocument xmlDoc, IStandardDoc standardDoc, out string errorString);

        void ParseRegionAndVersionByIxp3(DmsFile dmsFile, out string region, out string version);

        /// <summary>
        /// The custom object is passed by ref, so the caller's reference may be replaced with a new
        /// one.
        /// </summary>
        void SetPubFromIxp3(ref ICustomObject customObject, DmsFile dmsFile);

        bool ReadIxp3OutputType(DmsFile dmsFile, out string name, out string outputFolder, out string outputType);
    }
}
