/*
 * Wraps a Common.Core.Logic.AttributeMapping and exposes its data-model fields through
 * IAttributeMapping. Nullable fields are turned into their defaults. Value mappings are built on
 * first access and then cached.
 */
using System.Collections.Generic;
using Unity;
using VELTATIA.TRS.eCTD.Core.Interface;
using DocumentType = VELTATIA.TRS.WCF.DMS.Domain.DocumentType;

namespace VELTATIA.TRS.eCTD.Core.Base
{
    public class AttributeMapping : IAttributeMapping
    {
        protected Common.Core.Logic.AttributeMapping _mapping = null;
        protected IAttributeValueMappingCollection _valueMappings = null;

        public AttributeMapping(Common.Core.Logic.AttributeMapping mapping)
        {
            _mapping = mapping;
        }

        public long ProductKey
        {
            get
            {
                // A null product key reads as 0, so callers that require 1 skip such mappings.
                return _mapping.DataModel.ProductKey.GetValueOrDefault();
            }
        }

        public long MapType
        {
            get
            {
                return _mapping.DataModel.MapType;
            }
        }

        public string Volume
        {
            get
            {
                return _mapping.DataModel.Volume;
            }
        }

        public long DmsAttrType
        {
            get
            {
                return _mapping.DataModel.DmsAttrType;
            }
        }

        public string DmsAttr
        {
            get
            {
                return _mapping.DataModel.DmsAttr;
            }
        }

        public string VELVOVOAttr
        {
            get
            {
                return _mapping.DataModel.VelvovoAttr;
            }
        }

        public string Dms
        {
            get
            {
                return _mapping.DataModel.Dms;
            }
        }

        public DocumentType DocumentType
        {
            get
            {
                // Builds a new DocumentType from the stored DocType on every read.
                return new DocumentType(_mapping.DataModel.DocType);
            }
        }

        public int Inherit
        {
            get
            {
                // A null Inherit reads as 0; callers convert this to false.
                return System.Convert.ToInt32(_mapping.DataModel.Inherit.GetValueOrDefault());
            }
        }

        /// <summary>
        /// The first read wraps each underlying value mapping, in list order, and caches the
        /// collection. Changes to the underlying list after that are not seen.
        /// </summary>
        public virtual IAttributeValueMappingCollection ValueMappings
        {
            get
            {
                if (_valueMappings == null)
                {
                    _valueMappings = new AttributeValueMappingCollection();

                    foreach (Common.Core.Logic.AttributeValueMapping mapping in _mapping.ValueMappingList)
                        _valueMappings.Add(new AttributeValueMapping(mapping));
                }

                return _valueMappings;
            }
        }
    }
}
