/*
 * Declares a custom attribute that has an EctdCustomattribute data model, can be listed per
 * submission key, is filled from a DataRow, and is inserted, updated or deleted as a row.
 */
using VELTATIA.TRS.Common.Data.Interface;
using System.Collections;
using System.Data;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.Common.Region.Core.Base.Interface
{
    public interface ICustomAttribute : IIdObject
    {
        EctdCustomattribute DataModel { get; set; }
        CollectionBase GetCustomAttributeList(long submissionKey);
        void InsertDb();
        void DeleteDb();
        void UpdateDb();
        EctdCustomattribute Data2Object(DataRow row);
    }
}
