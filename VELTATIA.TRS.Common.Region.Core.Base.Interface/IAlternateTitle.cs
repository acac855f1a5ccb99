/*
 * Declares an alternate title that has a name and an EctdAlternatetitle data model, can be filled
 * from a DataRow, and is inserted, updated or deleted as a row.
 */
using System.Data;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.Common.Region.Core.Base.Interface
{
    public interface IAlternateTitle : INamedObject
    {
        EctdAlternatetitle DataModel { get; set; }
        void InsertDb();
        void DeleteDb();
        void UpdateDb();
        EctdAlternatetitle Data2Object(DataRow row);
    }
}
