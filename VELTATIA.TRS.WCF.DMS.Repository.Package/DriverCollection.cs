/*
 * Holds the MEF-imported export factories for IDmsRepository parts, each carrying
 * IDmsDriverMetadata, so callers can create repository instances on demand.
 */
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using log4net;
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace VELTATIA.TRS.WCF.DMS.Repository.Package
{
    public class DriverCollection : IDriverCollection
    {
        [ImportMany(typeof(IDmsRepository))]
        public IEnumerable<ExportFactory<IDmsRepository, IDmsDriverMetadata>> DmsExportFactories { get;set;}
    }
}
