// Stand-in for the GARVANEX licence library (GARVANEX.License.*): the outcome of reading a
// licence. The stand-in's licences are always Failed.
namespace GARVANEX.License.Interface
{
    public enum LicenseType
    {
        Failed
    }
}
