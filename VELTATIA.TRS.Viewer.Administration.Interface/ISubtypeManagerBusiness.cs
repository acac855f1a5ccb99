/*
 * Declares the non-eCTD subtype operations: listing, reading, inserting, updating, deleting and
 * reordering subtypes, plus deleting a subtype's dossiers and checking whether any of them is a
 * favorite.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System;
using VELTATIA.TRS.Viewer.Administration.Entity;
using log4net;

namespace VELTATIA.TRS.Viewer.Administration.Interface
{
    public interface ISubtypeManagerBusiness
    {
        IEnumerable<Subtype> GetSubtypes();
        bool InsertSubtype(Subtype subtype);
        bool UpdateSubtype(Subtype subtype, bool deleteDossiersRelatedToSubType);
        bool DeleteSubtype(int deleteTypeKey);
        void DeleteDossiersRelatedToSubType(int subTypeKey);
        bool ExistNonEctdDossiersSetFavorite(int subTypeKey);
        Subtype GetSubtype(int key);
        void UpdateSubtypeOrder(int key, int order);
    }
}
