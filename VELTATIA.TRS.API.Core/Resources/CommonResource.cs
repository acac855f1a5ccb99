/*
 * Declares an empty public class with no members.
 */
namespace VELTATIA.TRS.API.Core.Resources
{
    public class CommonResource
    {
    }
}
