/*
 * Adds two volume operations on top of PublicationBrowserLogic: writing the locked and grouped
 * flags of a publication's volumes back to the database, and reading the volumize dialog defaults
 * from a stored property plus a plugin setting. UpdateVolumeStatus loads the publication through
 * the inherited GetPublicationLogicService and saves each listed volume in turn.
 * GetVolumizeFromProperty parses the property value as XML and reads only the attributes of its
 * first node. Both methods do their work synchronously, wrap the result with Task.FromResult, and
 * log unexpected errors before rethrowing them.
 */
using VELTATIA.TRS.API.Core.Business;
using VELTATIA.TRS.API.NeeS.Plugin.Business.WorkerProcess;
using VELTATIA.TRS.API.NeeS.Plugin.Models;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.PDF.Vlm;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Pub.Framework.Logic;
using Microsoft.AspNetCore.Http;
using System;
using VELTATIA.TRS.Common.Office.Interface;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml;
using Unity;
using System.IO;

namespace VELTATIA.TRS.API.NeeS.Plugin.Business
{
    public class VolumeLogic : PublicationBrowserLogic
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Get Property Business
        /// </summary>
        [Dependency]
        public Func<PropertyBusiness> GetPropertyBusiness { set; get; }

        public VolumeLogic(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
        }
        /// <summary>
        /// Update Volume Status
        /// </summary>
        /// <param name="volumeObject"></param>
        /// <returns></returns>
        public async Task<bool> UpdateVolumeStatus(UpdateVolumeObjectModel volumeObject)
        {
            // Each volume is saved separately, so an exception part way through leaves the volumes
            // already processed saved and the rest unchanged.
            try
            {
                // If Volumes is not a VolumeCollection, the as-cast gives null and the first
                // GetVolume call throws; that error is logged and rethrown below.
                VolumeCollection allPublicationBrowserVolumes = (await GetPublicationLogicService.GetPublication(volumeObject.PublicationId, true)).Volumes as VolumeCollection;
                foreach (VolumeObjectModel volumeInfor in volumeObject.VolumeObjectModels)
                {
                    IVolume volumeObj = allPublicationBrowserVolumes.GetVolume(volumeInfor.ID);
                    // Lock takes precedence over group, so the two flags are never both set. With
                    // IsLocked true and IsGrouped true, the volume is saved locked and ungrouped;
                    // with both false, both flags are cleared.
                    if (volumeInfor.IsLocked)
                    {
                        volumeObj.IsLocked = true;
                        volumeObj.IsGrouped = false;
                        volumeObj.UpdateDb();
                    }
                    else if (volumeInfor.IsGrouped)
                    {
                        volumeObj.IsLocked = false;
                        volumeObj.IsGrouped = true;
                        volumeObj.UpdateDb();
                    }
                    else
                    {
                        volumeObj.IsLocked = false;
                        volumeObj.IsGrouped = false;
                        volumeObj.UpdateDb();
                    }
                }
                // Success always yields true; failures surface as exceptions, not as false.
                return await Task.FromResult(true);
            }
            catch (Exception e)
            {
                Log.Error("UpdateVolumeStatus throw error: ", e);
                throw;
            }
        }

        /// <summary>
        /// Get Volume From Property
        /// </summary>
        /// <param name="property"></param>
        /// <returns></returns>
        public async Task<object> GetVolumizeFromProperty(Core.Models.PropertyModel property)
        {
            // Runs outside the try, so a failure loading the property propagates without being
            // logged here.
            Core.Models.PropertyModel propertyModel = GetPropertyBusiness.Invoke().GetProperty(property);
            bool chkRenameLocked = false;
            bool chkDoNotDiscard = false;
            string txtLevels = null;
            bool chkAutoCreateVolumeBreaks = false;
            bool doNotShowVolumizeWarning= false;
            try
            {
                // A value other than true or false text makes Convert.ToBoolean throw. That falls
                // to the outer catch and is rethrown, unlike the XML errors below.
                string doNotShowVolumizeValue = PluginConfig.GetConfigValue("DoNotShowVolumizeWarning");
                if(!StringHelper.IsNullOrEmpty(doNotShowVolumizeValue, true))
                {
                    doNotShowVolumizeWarning = Convert.ToBoolean(doNotShowVolumizeValue);
                }

                string propertyValue = (string)propertyModel.PropertyValue;
                if (!StringHelper.IsNullOrEmpty(propertyValue))
                {
                    try
                    {
                        XmlDocument xmlDoc = new XmlDocument();
                        XmlTextReader xmlReader = new XmlTextReader(new System.IO.StringReader(propertyValue));
                        // With no resolver, the reader does not fetch external resources
                        // referenced by the XML.
                        xmlReader.XmlResolver = null;
                        // Only the first node is read; attributes of later nodes or of child nodes
                        // are ignored.
                        XmlNode xmlNode = xmlDoc.ReadNode(xmlReader);
                        XmlAttributeCollection attributeCollection = xmlNode.Attributes;
                        // Unrecognised attribute names are skipped, and if a name repeats, its
                        // last occurrence wins.
                        foreach (XmlAttribute attribute in attributeCollection)
                        {
                            if (attribute.Name == "chkRenameLocked")
                            {
                                chkRenameLocked = Convert.ToBoolean(attribute.Value);
                            }
                            else if (attribute.Name == "chkDoNotDiscard")
                            {
                                chkDoNotDiscard = Convert.ToBoolean(attribute.Value);
                            }
                            else if (attribute.Name == "txtLevels")
                            {
                                txtLevels = attribute.Value;
                            }
                            else if (attribute.Name == "chkAutoCreateVolumeBreaks")
                            {
                                chkAutoCreateVolumeBreaks = Convert.ToBoolean(attribute.Value);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Parse or conversion errors keep the values read so far. For example,
                        // with chkRenameLocked="true" followed by chkDoNotDiscard="maybe",
                        // chkRenameLocked is true and the rest stay at their defaults.
                        Log.Error("Error getting default vol dialog settings", ex);
                    }
                }

                // Tuple element names exist only at compile time, so a caller inspecting this
                // object sees five positional items in this order.
                return await Task.FromResult((chkRenameLocked, chkDoNotDiscard, txtLevels, chkAutoCreateVolumeBreaks, doNotShowVolumizeWarning));
            }
            catch (Exception e)
            {
                Log.Error("GetVolumizeFromProperty throw error: ", e);
                throw;
            }
        }
    }
}
