using System.Collections;

namespace VELTATIA.TRS.Common.Security.Interface
{
    /// <summary>
    /// A user or a group: something privileges are granted to.
    /// </summary>
    public interface ISecurityObject
    {
        long ID { get; set; }

        string Name { get; set; }

        ArrayList GetRelations(bool getFromCached = true);
    }
}
