/*
 * Task categories numbered from 1, so the default value 0 names no member.
 */
namespace VELTATIA.TRS.Viewer.Ectd.Entity.TaskManagement
{
    public enum TaskCategory
    {
        Major = 1,
        Minor = 2,
        Clarification =3
    }
}
