/*
 * Names the three kinds of document store a folder can reference.
 */
namespace VELTATIA.TRS.Pub.Region.Core.Base.Interface.Enums
{
    public enum DMSType
    {
        FileSystem,
        Documentum,
        LiveLink
    }
}
