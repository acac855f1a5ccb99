/*
 * Contract for a template record that wraps an EctdTemplate model and a Type string. Data2Object
 * builds the model from a DataRow, Initialize prepares the object, and
 * GetRegionTemplateForSubmission returns the regional template matching a given submission.
 */
using VELTATIA.TRS.Common.Data.Interface;
using SysStringBuilder = System.Text.StringBuilder;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.DB.Interface.Tables;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.Common.Region.Core.Base.Interface
{
    public interface IISMEctdTemplate : IIdObject
    {
        string Type { get; set; }
        VELTATIA.TRS.Common.Data.Domain.EctdTemplate DataModel { get; set; }
        void Initialize();
        VELTATIA.TRS.Common.Data.Domain.EctdTemplate Data2Object(DataRow row);
        IISMEctdTemplate GetRegionTemplateForSubmission(IEctdSubmission subm);
    }
}
