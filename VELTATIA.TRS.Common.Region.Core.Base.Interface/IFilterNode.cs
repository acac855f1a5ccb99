/*
 * Declares a filter node with an EctdFilternode data model; nodes are listed or all removed by
 * filter key, the kind of key ICustomFilter.GetCustomFilter takes, and are saved one by one.
 */
using VELTATIA.TRS.Common.Data.Interface;
using System.Collections;
using System;
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.Common.Region.Core.Base.Interface
{
    public interface IFilterNode
    {
        EctdFilternode DataModel { get; set; }
        CollectionBase GetFilterNodes(long filterKey);
        void DeleteAll(long filterKey);
        void InsertDb();
        void DeleteDb();
        void UpdateDb();
        EctdFilternode Data2Object(System.Data.DataRow row);
    }
}
