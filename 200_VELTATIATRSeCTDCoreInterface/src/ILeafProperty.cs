using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;

namespace VELTATIA.TRS.eCTD.Core.Interface
{
    public interface ILeafProperty
    {
        void SaveDocumentDetail(IProperty leafProperty, List<object> docDesc);
        IList<object> GetDocumentDetail(IProperty leafProperty);
    }
}
