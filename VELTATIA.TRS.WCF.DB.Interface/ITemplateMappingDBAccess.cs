/*
 * Extends IRepository for EctdTemplatemapping with lookups by template node id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Objects;

namespace VELTATIA.TRS.WCF.DB.Interface
{
    public interface ITemplateMappingDBAccess : IRepository<EctdTemplatemapping>
    {
        IList<EctdTemplatemapping> GetTemplateMappingsByTemplateNodeId(string templateNodeId);
        /// <summary>
        /// Narrows the lookup by dtdType and dtdVersion as well as the template node id, and
        /// returns only the mapped element name as a string.
        /// </summary>
        string GetMappedElementNameByDtdAndTemplateNodeId(string dtdType, string dtdVersion, string templateNodeId);
        DataSet GetAllTemplateMappings();
    }
}
