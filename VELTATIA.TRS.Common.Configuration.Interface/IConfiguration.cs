/*
 * Declares a named configuration with an enabled flag, a description and a credential.
 */
namespace VELTATIA.TRS.Common.Configuration.Interface
{
    public interface IConfiguration
    {
        string Name { get; set; }

        bool Enabled { get; set; }

        ICredential Credential { get; set; }

        string Description { get; set; }
    }
}
