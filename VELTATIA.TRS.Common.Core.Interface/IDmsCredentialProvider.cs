using VELTATIA.TRS.WCF.DMS.Domain;
namespace VELTATIA.TRS.Common.Core.Interface
{
    /// <summary>
    /// Hands out the credential for document-store calls, so callers need not know its source.
    /// </summary>
    public interface IDmsCredentialProvider
    {
        DmsCredential GetDmsCredential();
    }
}
