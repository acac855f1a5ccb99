using System.Collections;

namespace VELTATIA.TRS.Common.Security.Interface
{
    /// <summary>
    /// A user or a group: something privileges are granted to.
    /// </summary>
    public interface ISecurityObject : VELTATIA.TRS.Common.Data.Interface.INamedObject
    {
        ArrayList GetRelations(bool getFromCached = true);
    }
}
