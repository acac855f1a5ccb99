// Stand-in for the GARVANEX licence library (GARVANEX.License.*): a licensed feature as the
// licence reports it. The stand-in never reports one.
namespace GARVANEX.License.Interface
{
    public interface ILicenseFeature
    {
        string Name { get; }

        bool Enable { get; }

        string Option { get; }
    }
}
