using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic.Attributes;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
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
