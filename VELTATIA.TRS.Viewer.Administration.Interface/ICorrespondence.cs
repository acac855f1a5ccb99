/*
 * Exposes correspondence data as a System.Data.DataTable; ICorrespondenceManagerBusiness creates
 * the instances.
 */
using PathUtility = VELTATIA.TRS.Common.Win.IO.Path;
using System.Collections.Generic;
using System.Data;
using System;

namespace VELTATIA.TRS.Viewer.Administration.Interface
{
    public interface ICorrespondence
    {
        System.Data.DataTable GetCorrespondenceData();
    }
}
