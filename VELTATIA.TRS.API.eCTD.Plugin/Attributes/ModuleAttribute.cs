/*
 * Lists the resource kinds that privilege attributes target and the OR/AND modes for combining
 * privileges.
 */
namespace VELTATIA.TRS.API.eCTD.Plugin.Attributes
{
    public enum ResourceTypes
    {
        Application,
        Submission,
        Folder,
        Leaf,
        Module
    }

    public enum PrivilegesOperator
    {
        OR,
        AND
    }
}
