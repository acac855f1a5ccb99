/*
 * Holds MEF export factories for drivers. Each CreateExport call yields a new IDmsRepository, and
 * the metadata can be read without creating one.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace VELTATIA.TRS.WCF.DMS.Repository.Interface
{
    public interface IDriverCollection
    {
        IEnumerable<ExportFactory<IDmsRepository, IDmsDriverMetadata>> DmsExportFactories { get; set; }
    }
}
