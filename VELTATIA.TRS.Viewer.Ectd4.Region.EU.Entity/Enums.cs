/*
 * A static class with no members and no enumerations.
 */
namespace VELTATIA.TRS.Viewer.Ectd4.Region.EU.Entity
{
    public static class Enums
    {
    }
}
