namespace VELTATIA.TRS.Common.Data.Interface.Enums
{
    /// <summary>
    /// Leaf types stored in the leaf node's LeafType column beside the values of <see cref="LeafType"/>.
    /// They are numbered above LeafType's range, so they never match one of its members.
    /// </summary>
    public enum KnownLeafType
    {
        /// <summary>US provider leaf; it is not counted among a submission's leaves.</summary>
        UsProviderLeaf = 1000
    }
}
