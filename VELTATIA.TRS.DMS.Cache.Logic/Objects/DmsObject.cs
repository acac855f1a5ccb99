/*
 * Named node that writes itself into a sweep record list when traversed.
 */
namespace VELTATIA.TRS.DMS.Cache.Logic.Objects
{
    using System.Collections;

    public interface DmsObject
    {
        string Name { get; set; }
        void Traverse(ArrayList list, SweepFileInfo sweepFileInfo);
    }
}
