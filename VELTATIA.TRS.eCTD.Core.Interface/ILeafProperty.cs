/*
 * Declares saving and reading a document detail list for a leaf property. Save takes a List of
 * object and read returns an IList of object, so entries are untyped and callers must cast them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using IProperty = VELTATIA.TRS.Common.Data.Interface.IProperty;

namespace VELTATIA.TRS.eCTD.Core.Interface
{
    public interface ILeafProperty
    {
        void SaveDocumentDetail(global::VELTATIA.TRS.Common.Data.Interface.IProperty leafProperty, List<object> docDesc);
        IList<object> GetDocumentDetail(global::VELTATIA.TRS.Common.Data.Interface.IProperty leafProperty);
    }
}
