/*
 * Declares one attribute mapping that links a DMS attribute to a VELVOVO attribute. It is keyed by
 * product, map type, volume and document type, and carries its value mappings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DocumentType = VELTATIA.TRS.WCF.DMS.Domain.DocumentType;

namespace VELTATIA.TRS.eCTD.Core.Interface
{
    public interface IAttributeMapping
    {
        long ProductKey { get; }
        long MapType { get; }
        string Volume { get; }
        long DmsAttrType { get; }
        string DmsAttr { get; }
        string VELVOVOAttr { get; }
        string Dms { get; }
        DocumentType DocumentType { get; }
        int Inherit { get; }
        IAttributeValueMappingCollection ValueMappings { get; }
    }
}
