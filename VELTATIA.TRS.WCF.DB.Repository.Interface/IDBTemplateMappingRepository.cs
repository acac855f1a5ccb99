/*
 * Declares template mapping data access: lookups by key, by DTD type and version, and by element
 * name or template node id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBTemplateMappingRepository : IDBAccess, IDisposable
    {
        Int64? AddNew(EctdTemplatemapping param);
        Int64? Delete(Int64 param);
        EctdTemplatemapping Find(Int64 param);
        DataSet GetAllTemplateMappings();
        DataSet GetTemplateMappings(String dtdType, String dtdVersion);
        /// <summary>
        /// Returns a single element name string, whereas the lookup by template node id below
        /// returns a list.
        /// </summary>
        String GetMappedElementNameByDtdAndTemplateNodeId(String dtdType, String dtdVersion, String templateNodeId);
        DataSet GetTemplateMappingsByElementName(string elementName);
        IList<EctdTemplatemapping> GetTemplateMappingsByTemplateNodeId(String templateNodeId);
        Int64? Update(EctdTemplatemapping param);
    }
}
