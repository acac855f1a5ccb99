/*
 * Declares LmLinkrelationship access with add, find, update, totals per hyperlink, and two Delete
 * overloads. One overload takes a single key and the other takes a hyperlink key and a link group
 * key.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBLinkRelationshipRepository : IDBAccess, IDisposable
    {
        long? AddNew(LmLinkrelationship param);
        long? Delete(long param);
        /// <summary>
        /// Returns a plain long, while the single-key overload returns a nullable long.
        /// </summary>
        long Delete(long hyperlinkKey, long linkGroupKey);
        LmLinkrelationship Find(long param);
        DataSet GetTotalLinkRelationshipByHyperlink(long hyperlinkKey);
        DataSet GetTotalLinkRelationshipByHyperlinkAndLinkGroup(long hyperlinkKey,long linkGroupKey);
        long? Update(LmLinkrelationship param);
    }
}
