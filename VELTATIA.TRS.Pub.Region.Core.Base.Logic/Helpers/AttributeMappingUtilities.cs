/*
 * Builds a table of publisher attribute values for a DMS object and copies up to four recognised
 * entries onto a publication node. SetNodeAttributes calls GetMappedAttributes, which loads the
 * Publisher attribute mappings and keeps those whose DMS driver, volume (or "[All]") and document
 * type fit the object. For each kept mapping it reads the object's attribute, joins arrays or
 * lists into one string, translates the value through the value mappings and stores it under the
 * target attribute name. ResolveDMSAttribute then walks that table and sets the node's name, short
 * title, output mapping or number. The service helper is created lazily from an injected factory
 * and cached.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using log4net;
using Unity;
using Unity;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Helpers
{
    public class AttributeMappingUtilities : IAttributeMappingUtilities
    {
        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        private IServiceHelper _serviceHelper;

        /// <summary>
        /// Created on first read from the injected factory and cached for later reads; returns null
        /// while no factory has been injected.
        /// </summary>
        protected IServiceHelper ServiceHelper
        {
            get
            {
                if (_serviceHelper == null && GetServiceHelper != null)
                {
                    _serviceHelper = GetServiceHelper();
                }
                return _serviceHelper;
            }
        }

        /// <summary>
        /// Injected factories; GetMappedAttributes calls each one once per run, one for the mapping
        /// list and one for the product lookup.
        /// </summary>
        [Dependency]
        public Func<AttributeMapping> CreateAttributeMapping { get; set; }

        [Dependency]
        public Func<IProducts> CreateProducts { get; set; }

        /// <summary>
        /// Unity uses this parameterless constructor, and the [Dependency] properties are filled in
        /// after construction.
        /// </summary>
        [InjectionConstructor]
        public AttributeMappingUtilities()
        {}
        
        public void SetNodeAttributes(IPubNode node, DmsContent sourceContent)
        {
            // The content's DmsFile is the object whose attributes get mapped.
            SetNodeAttributes(node, sourceContent.DmsFile);
        }

        public void SetNodeAttributes(IPubNode node, DmsObject dmsObject)
        {
            // Any failure while building or applying the table is logged and swallowed, so the
            // node keeps whatever values were set before the failing step.
            try
            {
                Hashtable publisherMappingTable = GetMappedAttributes(dmsObject);
                ResolveDMSAttribute(publisherMappingTable, dmsObject, node);
            }
            catch (Exception _ex)
            {
                Log.Error("Attribute mapping failed, DMS might not support attribute mapping.", _ex);
                return;
            }
        }

        /// <summary>
        /// Keys are lower-cased before matching, so "Node-Title" hits the first case. Keys outside
        /// the four cases are ignored, and an empty value leaves that node property unchanged.
        /// </summary>
        public void ResolveDMSAttribute(Hashtable publisherMappingTable, DmsObject dmsObject,IPubNode node)
        {
            IDictionaryEnumerator enumerator = publisherMappingTable.GetEnumerator();

            while (enumerator.MoveNext())
            {
                string _mappedresult = enumerator.Value.ToString();

                switch (enumerator.Key.ToString().ToLower())
                {
                    case "node-title":
                    {
                        if (_mappedresult != string.Empty)
                        {
                            node.Name = _mappedresult;
                        }
                        break;
                    }
                    case "node-short-title":
                    {
                        if (_mappedresult != string.Empty)
                        {
                            node.ShortTitle = _mappedresult;
                        }
                        break;
                    }
                    case "node-output-mapping":
                    {
                        if (_mappedresult != string.Empty)
                        {
                            node.OutputMapping = _mappedresult;
                        }
                        break;
                    }
                    case "node-number":
                    {
                        if (_mappedresult != string.Empty)
                        {
                            node.NodeNumber = _mappedresult;
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns an empty table when there is no Publisher mapping list or dmsObject is null.
        /// Otherwise it holds one entry per target attribute that yielded a value. Failures are
        /// logged and rethrown, and the using block disposes the repository either way.
        /// </summary>
        public Hashtable GetMappedAttributes(DmsObject dmsObject)
        {
            try
            {
                using (IDmsMetaRepository cIDmsMetaRepository = ServiceHelper.GetDmsMetaRepository())
                {
                    Hashtable htableMetaData = new Hashtable();
                    AttributeMapping objAttMap = CreateAttributeMapping();
                    IProducts objProds = CreateProducts();
                    AttributeMappingCollection attributesMappings = objAttMap.GetAttributeMappingList(TrsProducts.Publisher) as AttributeMappingCollection;

                    // Checked here because dmsObject is dereferenced just below.
                    if (attributesMappings == null || dmsObject == null)
                        return htableMetaData;

                    // Get the Publisher product id
                    long publisherProductId = objProds.GetProductByName(Enum.GetName(typeof(TrsProducts), TrsProducts.Publisher)).ID;

                    DmsVolume dmsVolume = dmsObject.Volume;
                    string strVolumeName = dmsObject.Volume.Name;
                    string strDMSName = ServiceHelper.DmsManager.GetDriverName(dmsObject.DmsRepositoryName);
                    string strObjectType = dmsObject.NativeType;

                    // A mapping qualifies only if DmsAttrType is 0, its product key is the
                    // Publisher id, MapType is non-zero, its DMS equals the object's driver name,
                    // and its volume equals the object's volume or "[All]".
                    foreach (AttributeMapping _mapping in attributesMappings)
                    {
                        // Concentrate only on Publisher product mapping
                        if (_mapping.DataModel.DmsAttrType == 0 && _mapping.DataModel.ProductKey == publisherProductId && _mapping.DataModel.MapType != 0 &&
                           (StringHelper.Equals(_mapping.DataModel.Dms, strDMSName, true, true, true) &&
                            (StringHelper.Equals(_mapping.DataModel.Volume, strVolumeName, true, true, true) || StringHelper.Equals(_mapping.DataModel.Volume, "[All]", true, true, true))))
                        {
                            // An empty DocType applies to every object type. Otherwise the type
                            // must match exactly, or Inherit must be true and VolumeIsSubType must
                            // pass for the object type and DocType. For example, with DocType
                            // "Document", object type "Report" and Inherit false, the mapping is
                            // skipped.
                            if (!StringHelper.IsNullOrEmpty(_mapping.DataModel.DocType, true))
                            {
                                if (!StringHelper.Equals(_mapping.DataModel.DocType, strObjectType, true, true, true))
                                {
                                    if (!Convert.ToBoolean(_mapping.DataModel.Inherit) || !cIDmsMetaRepository.VolumeIsSubType(dmsVolume, strObjectType, _mapping.DataModel.DocType))
                                    {
                                        continue;
                                    }
                                }
                            }

                            // Update the Attribute Type
                            string metaValue = string.Empty;

                            // Get the Object type attributes
                            IEnumerable<DmsAttributeInfo> objAttributes = cIDmsMetaRepository.ObjectGetAttributes(dmsObject).Cast<DmsAttributeInfo>();
                            object rst = null;
                            // A failing attribute read is logged and treated like a missing
                            // attribute, so one bad mapping does not stop the rest.
                            try
                            {
                                rst = _mapping.GetValue(objAttributes);
                            }
                            catch (Exception ex)
                            {
                                Log.Error(ex);
                            }
                            if (rst == null)
                            {
                                // Attribute not exist
                                continue;
                            }

                            // Multi-valued results, arrays or List<object>, are joined into one
                            // string by DmsAttributeInfoHelper, and the value stays empty if Join
                            // returns null. Any other result uses ToString.
                            if (rst.GetType().IsArray)
                            {
                                object strarr = new DmsAttributeInfoHelper().Join(rst as object[]);
                                if (strarr != null)
                                    metaValue = Convert.ToString(strarr);
                            }
                            else if (rst is List<object>)
                            {
                                object strarr = new DmsAttributeInfoHelper().Join(rst as List<object>);
                                if (strarr != null)
                                    metaValue = Convert.ToString(strarr);
                            }
                            else
                            {
                                metaValue = rst.ToString();
                            }

                            // Update the Value Type Mapping
                            foreach (AttributeValueMapping valmapping in _mapping.ValueMappingList)
                            {
                                if (StringHelper.Equals(metaValue, valmapping.DataModel.DmsValue, false, true, true))
                                {
                                    metaValue = valmapping.DataModel.VelvovoValue;
                                    break;
                                }
                            }

                            // When several mappings target the same attribute, the first one in
                            // list order that produced a value wins, and later ones never
                            // overwrite it.
                            if (!htableMetaData.Contains(_mapping.DataModel.VelvovoAttr))
                            {
                                htableMetaData.Add(_mapping.DataModel.VelvovoAttr, metaValue);
                            }
                        }
                    }
                    return htableMetaData;
                }
            }
            catch (Exception ex)
            {
                // The plain throw keeps the original stack, and SetNodeAttributes catches it.
                if(Log.IsErrorEnabled) Log.Error("GetMappedAttributes threw exception: ", ex);
                throw;
            }
        }
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
