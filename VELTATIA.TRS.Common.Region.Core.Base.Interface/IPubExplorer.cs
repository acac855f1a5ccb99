/*
 * Contract for a named publishing explorer record backed by an IpubExplorer model, which can be
 * built from a DataRow and inserted.
 */
using VELTATIA.TRS.Common.Data.Interface;
using System;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.Common.Region.Core.Base.Interface
{
    public interface IPubExplorer : INamedObject
    {
        IpubExplorer DataModel { get; set; }
        void InsertDb();
        IpubExplorer Data2Object(System.Data.DataRow row);
    }
}
