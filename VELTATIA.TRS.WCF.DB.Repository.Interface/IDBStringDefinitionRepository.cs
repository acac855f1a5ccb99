/*
 * Joins the base data access contract with IDisposable and declares no members.
 */
using System;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBStringDefinitionRepository : IDBAccess, IDisposable
    {
    }
}
