/*
 * Attribute value mapping repository over VelvovoAttrvaluemapping, adding one query that returns
 * every mapping as a DataSet.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;

namespace VELTATIA.TRS.WCF.DB.Interface
{
    public interface IAttrValueMappingDBAccess : IRepository<VelvovoAttrvaluemapping>
    {
        DataSet GetAllAttributeValueMappings();
    }
}
