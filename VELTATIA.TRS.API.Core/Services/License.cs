/*
 * Declares an empty License class that has no members.
 */
namespace VELTATIA.TRS.API.Core.Services
{
    public class License
    {
    }
}
