/*
 * M1 to M5 equal 1 to 5, Null is 6, and 0 names no member.
 */
namespace VELTATIA.TRS.Viewer.Entity
{
    public enum Modules
    {
        M1 = 1,
        M2 = 2,
        M3 = 3,
        M4 = 4,
        M5 = 5,
        Null = 6
    };
}
