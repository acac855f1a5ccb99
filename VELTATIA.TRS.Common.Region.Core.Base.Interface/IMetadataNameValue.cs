/*
 * Contract pairing a metadata name with its value, plus free Tag and Owner objects. Initialize
 * links a name, a string value and a sub-publication mapping, and Db2Object fills the pair from a
 * DataRow. GetAllActiveDataSet has overloads for a publication, an application or a submission.
 */
using System.Data;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.DB.Interface.Tables;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.Common.Region.Core.Base.Interface
{
    public interface IMetadataNameValue
    {
        IMetadataName MetadataName { get; }
        IMetadataValue MetadataValue { get; }
        object Tag { get; set; }
        object Owner { get; set; }
        void Initialize(IMetadataName mName, string mValue, ISubPubMapping subPub);
        void Db2Object(DataRow row);
        void InsertDb();
        void DeleteDb();
        void UpdateDb();
        DataSet GetAllActiveDataSet(IPubPublication pub);
        DataSet GetAllActiveDataSet(IISMEctdApplication app);
        DataSet GetAllActiveDataSet(IEctdSubmission subm);
    }
}
