using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Interface.Models;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Data.Interface;
using log4net;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Unity;
using Unity;

namespace VELTATIA.TRS.API.Admin.Plugin.Business
{
    /// <summary>
    /// Admin operations on attribute mappings and their value mappings; each successful write also
    /// records an audit trail entry for the logged-in user.
    /// </summary>
    public class AttributeMappingBusiness : BaseAdminLogic
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [Dependency]
        public Func<IAttributeMapping> CreateAttributeMapping { get; set; }
        [Dependency]
        public Func<IAttributeValueMapping> CreateAttributeValueMapping { get; set; }

        //AttributeMapping
        public async Task<IList<VelvovoAttrmapping>> GetAttributeMappingsByProduct(long productId)
        {
            return await Task.Run(() =>
            {
                try
                {
                    IList<VelvovoAttrmapping> mappings = new List<VelvovoAttrmapping>();
                    foreach (VELTATIA.TRS.Common.Core.Logic.AttributeMapping attributeMapping in this.CreateAttributeMapping().GetAttributeMappingList())
                    {
                        if (attributeMapping.DataModel.ProductKey == productId)
                            mappings.Add(attributeMapping.DataModel);
                    }

                    return mappings;
                }
                catch (Exception ex)
                {
                    Log.Error("GetAttributeMappingsByProduct", ex);
                    return new List<VelvovoAttrmapping>();
                }
            });
        }

        /// <summary>
        /// The audit entry is written only after InsertDb succeeds, so a failed insert leaves no
        /// trail.
        /// </summary>
        public async Task<VelvovoAttrmapping> AddAttributeMapping(VelvovoAttrmapping newMapping)
        {
            return await Task.Run(() =>
            {
                try
                {
                    IAttributeMapping attributeMapping = this.CreateAttributeMapping();
                    attributeMapping.DataModel = newMapping;
                    attributeMapping.InsertDb();

                    // An empty label is recorded as "N/A" in the audit; a null label passes
                    // through unchanged.
                    string label = attributeMapping.DataModel.Label == string.Empty ? "N/A" : attributeMapping.DataModel.Label;
                    ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(this.GetServiceHelper().LoginService.User.ID, TrsAuditableActions.SystemAttributeMapping, "AuditTrail.AttributeMapping.Created.5", new string[] { attributeMapping.DataModel.Dms + "\\" + attributeMapping.DataModel.Volume, attributeMapping.DataModel.DocType, attributeMapping.DataModel.DmsAttr, attributeMapping.DataModel.VelvovoAttr, label }));

                    return attributeMapping.DataModel;
                }
                catch (Exception ex)
                {
                    Log.Error("AddAttributeMapping", ex);
                    throw ex;
                }
            });
        }

        /// <summary>
        /// Linear scan of all mappings; returns the first match by map key, or null. Entries with
        /// no data model are skipped.
        /// </summary>
        private VelvovoAttrmapping GetAttributeMappingByMapKey(long key)
        {
            foreach (VELTATIA.TRS.Common.Core.Logic.AttributeMapping attributeMapping in CreateAttributeMapping().GetAttributeMappingList())
            {
                if (attributeMapping == null || attributeMapping.DataModel == null) continue;
                if (attributeMapping.DataModel.MapKey == key)
                    return attributeMapping.DataModel;
            }
            return null; // Not found
        }

        /// <summary>
        /// Looks up the stored mapping first so the audit can show old and new values side by side.
        /// Returns null without writing when the map key is unknown.
        /// </summary>
        public async Task<VelvovoAttrmapping> ModifyAttributeMapping(VelvovoAttrmapping updatedMapping)
        {
            return await Task.Run(() =>
            {
                try
                {
                    VelvovoAttrmapping existingMapping = GetAttributeMappingByMapKey(updatedMapping.MapKey);
                    if (existingMapping == null)
                        return null;

                    IAttributeMapping attributeMapping = this.CreateAttributeMapping();
                    attributeMapping.DataModel = updatedMapping;
                    // The whole incoming model replaces the stored one; any field the caller
                    // leaves out is written as sent.
                    attributeMapping.UpdateDb();

                    // audit trail entry for updating ims attribute mapping.
                    ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(this.GetServiceHelper().LoginService.User.ID, TrsAuditableActions.SystemAttributeMapping, "AuditTrail.AttributeMapping.Modified.2", new string[] { existingMapping.Dms + "," + existingMapping.Volume + "," + existingMapping.DocType + "," + existingMapping.DmsAttr + "," + existingMapping.VelvovoAttr + "," + existingMapping.Label, updatedMapping.Dms + "," + updatedMapping.Volume + "," + updatedMapping.DocType + "," + updatedMapping.DmsAttr + "," + updatedMapping.VelvovoAttr + "," + updatedMapping.Label }));

                    return attributeMapping.DataModel;
                }
                catch (Exception ex)
                {
                    Log.Error("ModifyAttributeMapping", ex);
                    throw ex;
                }
            });
        }

        /// <summary>
        /// Returns false without touching the database when the map key is unknown; true once the
        /// row is deleted and audited.
        /// </summary>
        public async Task<bool> DeleteAttributeMapping(long mapKey)
        {
            return await Task.Run(() =>
            {
                try
                {
                    IAttributeMapping attributeMapping = this.CreateAttributeMapping();
                    var mapping = GetAttributeMappingByMapKey(mapKey);
                    if (mapping == null)
                        return false;

                    attributeMapping.DataModel = mapping;
                    attributeMapping.DeleteDb();

                    // audit trail entry for removing ims attribute mapping.
                    ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(this.GetServiceHelper().LoginService.User.ID, TrsAuditableActions.SystemAttributeMapping,
                        "AuditTrail.AttributeMapping.Removed.5", new string[] { attributeMapping.DataModel.Dms, attributeMapping.DataModel.Volume, attributeMapping.DataModel.DocType, attributeMapping.DataModel.DmsAttr, attributeMapping.DataModel.VelvovoAttr }));
                    return true; // Successfully deleted
                }
                catch (Exception ex)
                {
                    Log.Error("DeleteAttributeMapping", ex);
                    throw ex;
                }
            });
        }

        /// <summary>
        /// Errors yield an empty list. The log text reuses the product lookup's name, so search the
        /// log for that string.
        /// </summary>
        public async Task<IList<VelvovoAttrvaluemapping>> GetValueMappingsByMapKey(long mapKey)
        {
            return await Task.Run(() =>
            {
                try
                {
                    IList<VelvovoAttrvaluemapping> mappings = new List<VelvovoAttrvaluemapping>();
                    foreach (VELTATIA.TRS.Common.Core.Logic.AttributeValueMapping valueMapping in this.CreateAttributeValueMapping().GetAttributeValueMappingList(mapKey))
                    {
                        mappings.Add(valueMapping.DataModel);
                    }

                    return mappings;
                }
                catch (Exception ex)
                {
                    Log.Error("GetAttributeMappingsByProduct", ex);
                    return new List<VelvovoAttrvaluemapping>();
                }
            });
        }

        /// <summary>
        /// Only DmsValue, VelvovoValue and MapKey are copied onto the fresh model; other fields of the
        /// argument are ignored. The dms, volume and docType arguments feed only the audit text.
        /// </summary>
        public async Task<VelvovoAttrvaluemapping> AddValueMapping(VelvovoAttrvaluemapping newValueMap, string dms, string volume, string docType)
        {
            return await Task.Run(() =>
            {
                try
                {
                    IAttributeValueMapping attributeValueMapping = this.CreateAttributeValueMapping();
                    attributeValueMapping.DataModel.DmsValue = newValueMap.DmsValue;
                    attributeValueMapping.DataModel.VelvovoValue = newValueMap.VelvovoValue;
                    attributeValueMapping.DataModel.MapKey = newValueMap.MapKey;
                    attributeValueMapping.InsertDb();
                    // audit trail entry for adding attribute value mapping.
                    ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(
                        this.GetServiceHelper().LoginService.User.ID, TrsAuditableActions.SystemAttributeMapping,
                        "AuditTrail.AttributeValueMapping.Created.5", 
                        new string[] { newValueMap.DmsValue, newValueMap.VelvovoValue, dms, volume, docType }));
                    return attributeValueMapping.DataModel;
                }
                catch (Exception ex)
                {
                    Log.Error("AddValueMapping", ex);
                    throw ex;
                }
            });
        }

        /// <summary>
        /// Returns null without writing when the value key is unknown, so a missing row can be told
        /// apart from a save.
        /// </summary>
        public async Task<VelvovoAttrvaluemapping> ModifyValueMapping(VelvovoAttrvaluemapping updatedValueMap, string dms, string volume, string docType)
        {
            return await Task.Run(() =>
            {
                try
                {
                    VelvovoAttrvaluemapping existingValueMap = GetValueMappingByValueKey(updatedValueMap.ValueKey);
                    if (existingValueMap == null)
                        return null;
                    IAttributeValueMapping attributeValueMapping = this.CreateAttributeValueMapping();
                    attributeValueMapping.DataModel = updatedValueMap;
                    attributeValueMapping.UpdateDb();

                    // audit trail entry for updating attribute value mapping.
                    ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(this.GetServiceHelper().LoginService.User.ID, TrsAuditableActions.SystemAttributeMapping,
                        "AuditTrail.AttributeValueMapping.Modified.5", new string[] { existingValueMap.DmsValue, existingValueMap.VelvovoValue,
                           string.Format("'{0}' '{1}'", updatedValueMap.DmsValue, updatedValueMap.VelvovoValue), dms + "\\" + volume, docType}));
                    return attributeValueMapping.DataModel;
                }
                catch (Exception ex)
                {
                    Log.Error("ModifyValueMapping", ex);
                    throw ex;
                }
            });
        }

        /// <summary>
        /// Deleting an unknown value key returns false and leaves no audit entry.
        /// </summary>
        public async Task<bool> DeleteValueMapping(long deletedValueMapKey, string dms, string volume, string docType)
        {
            return await Task.Run(() =>
            {
                try
                {
                    IAttributeValueMapping attributeValueMapping = this.CreateAttributeValueMapping();
                    var existingValueMap = GetValueMappingByValueKey(deletedValueMapKey);
                    if (existingValueMap == null)
                        return false;
                    attributeValueMapping.DataModel = existingValueMap;
                    attributeValueMapping.DeleteDb();
                    ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(this.GetServiceHelper().LoginService.User.ID, TrsAuditableActions.SystemAttributeMapping,
                        "AuditTrail.AttributeValueMapping.Removed.5", new string[] { existingValueMap.DmsValue, existingValueMap.VelvovoValue, dms, volume, docType }));
                    return true; // Successfully deleted
                }
                catch (Exception ex)
                {
                    Log.Error("DeleteValueMapping", ex);
                    throw ex;
                }
            });
        }

        /// <summary>
        /// Scans the value mappings returned by the parameterless list call for the first matching
        /// value key, skipping entries with no data model. Returns null when none matches.
        /// </summary>
        private VelvovoAttrvaluemapping GetValueMappingByValueKey(long key)
        {
            foreach (VELTATIA.TRS.Common.Core.Logic.AttributeValueMapping valueMapping in CreateAttributeValueMapping().GetAttributeValueMappingList())
            {
                if (valueMapping == null || valueMapping.DataModel == null) continue;
                if (valueMapping.DataModel.ValueKey == key)
                    return valueMapping.DataModel;
            }
            return null; // Not found
        }
    }
}
