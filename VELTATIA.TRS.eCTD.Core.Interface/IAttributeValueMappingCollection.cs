/*
 * Declares a collection of attribute value mappings that are added one at a time and then
 * consulted by GetDmsValue to map an object value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Utility.Helper;

namespace VELTATIA.TRS.eCTD.Core.Interface
{
    public interface IAttributeValueMappingCollection
    {
        void Add(IAttributeValueMapping mapping);
        object GetDmsValue(object value);
    }
}
