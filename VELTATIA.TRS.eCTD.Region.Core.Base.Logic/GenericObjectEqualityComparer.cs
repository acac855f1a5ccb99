/*
 * Equality comparer that picks its comparison from the simple name of T. INodeGroup and IMetaData
 * get structural comparisons on names and values. Any other T is never equal, even to itself, yet
 * hashes with its own GetHashCode. The switch matches typeof(T).Name, so T must be exactly the
 * interface, not an implementing class, for the structural path to apply.
 */
using System.Collections.Generic;
using VELTATIA.TRS.Common.Core.Interface;
using System.Linq;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Logic
{
    public class  GenericObjectEqualityComparer<T> : IEqualityComparer<T>
    {
        public bool Equals( T x, T y )
        {
            switch ( ObjectName )
            {
                case "INodeGroup":
                    return NodeGroupEquals((INodeGroup) (object) x, (INodeGroup) (object) y);

                case "IMetaData":
                    return MetaDataEquals((IMetaData) (object) x, (IMetaData) (object) y);

                default: return false;
            }
        }

        /// <summary>
        /// Cheapest checks run first: property counts, then template names, then the sorted
        /// "Name:Value" strings of the properties, so property order does not matter.
        /// </summary>
        private bool NodeGroupEquals( INodeGroup x, INodeGroup y)
        {
            bool result = x.Properties.Count == y.Properties.Count;

            if ( !result ) return result;

            result = x.Template.Name == y.Template.Name;
            
            if ( !result ) return result;

            var xMetadata = x.Properties.Cast<IMetaData>().Select( t => t.Name + ":" + t.Value ).OrderBy( t => t );
            var yMetadata = y.Properties.Cast<IMetaData>().Select( t => t.Name + ":" + t.Value ).OrderBy( t => t );

            result = xMetadata.SequenceEqual( yMetadata );

            if ( !result ) return result;

            result = x.NodeGroups.Count == y.NodeGroups.Count;

            if ( !result ) return result;
            
            // SelectMany keeps child order while sorting happens within each child, so the same
            // children in a different order compare unequal; grandchildren are not compared.
            var xRegionMetadata = x.NodeGroups.Cast<INodeGroup>().SelectMany(t => t.Properties.Cast<IMetaData>().Select(z => z.Name + ":" + z.Value).OrderBy(z => z));
            var yRegionMetadata = y.NodeGroups.Cast<INodeGroup>().SelectMany(t => t.Properties.Cast<IMetaData>().Select(z => z.Name + ":" + z.Value).OrderBy(z => z));

            result = xRegionMetadata.SequenceEqual(yRegionMetadata);

            return result;
        }

        private bool MetaDataEquals( IMetaData x, IMetaData y )
        {
            return x.Name.Equals(y.Name) && x.Value.Equals(y.Value);
        }

        public int GetHashCode( T obj )
        {
            switch ( ObjectName )
            {
                case "INodeGroup":
                    return GetNodeGroupHashCode((INodeGroup) (object)obj);

                case "IMetaData":
                    return GetMetaDataHashCode((IMetaData) (object)obj);

                default: return obj.GetHashCode();
            }
        }

        /// <summary>
        /// Summing property hashes ignores order, matching the sorted comparison; for example,
        /// properties with hashes 3 and 5 give 8 in either order.
        /// </summary>
        private int GetNodeGroupHashCode(INodeGroup obj)
        {
            var result = 0;

            foreach (IMetaData metaData in obj.Properties)
            {
                result += GetMetaDataHashCode(metaData);
            }

            return result;
        }

        private int GetMetaDataHashCode( IMetaData obj)
        {
            return obj.Name.GetHashCode() + obj.Value.GetHashCode();
        }
        /// <summary>
        /// Computed once per instance, for example "INodeGroup" when T is INodeGroup.
        /// </summary>
        protected string ObjectName { get; } = typeof(T).Name;
    }
}
