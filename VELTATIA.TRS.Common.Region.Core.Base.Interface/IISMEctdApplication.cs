/*
 * Contract for an application record that wraps an EctdApplication domain model and carries a free
 * Tag object. Data2Object builds the model from a DataRow and InsertDb stores it. The three Get
 * methods return its submissions, mapped publications and granted applications as untyped
 * CollectionBase lists.
 */
using DataRow = System.Data.DataRow;
using PubPublicationCollection = VELTATIA.TRS.Common.Core.Logic.PubPublicationCollection;
using System.Collections;
using System.Data;
using System;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.DB.Interface.Tables;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.Common.Region.Core.Base.Interface
{
    public interface IISMEctdApplication : IIdObject
    {
        object Tag { get; set; }
        VELTATIA.TRS.Common.Data.Domain.EctdApplication DataModel { get; set; }
        void InsertDb();
        VELTATIA.TRS.Common.Data.Domain.EctdApplication Data2Object(System.Data.DataRow row);
        CollectionBase GetSubmissions();
        CollectionBase GetMappedPublications();
        CollectionBase GetGrantedApplications();
    }
}
