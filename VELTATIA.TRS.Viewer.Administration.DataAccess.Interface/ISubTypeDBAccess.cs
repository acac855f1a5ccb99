/*
 * Data-access contract for subtype records: list, fetch by key, insert, update, delete, reorder,
 * delete related dossiers and check for favorite non-eCTD dossiers.
 */
using System.Collections.Generic;
using VELTATIA.TRS.Viewer.Administration.Entity;

namespace VELTATIA.TRS.Viewer.Administration.DataAccess.Interface
{
    public interface ISubTypeDBAccess
    {
        List<Subtype> GetSubtypes();

        Subtype GetSubtype(int key);

        int InsertSubtype(Subtype subtype);

        int UpdateSubtype(Subtype subtype);

        int DeleteSubtype(int subtypeKey);

        void UpdateOrder(int subtypeKey, int order);

        void DeleteDossiersRelatedToSubType(int subtypeKey);

        bool ExistNonEctdDossiersSetFavorite(int subtypeKey);
    }
}
