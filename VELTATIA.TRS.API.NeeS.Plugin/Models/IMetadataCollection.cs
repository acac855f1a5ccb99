using System.Collections.Generic;

namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    /// <summary>
    /// One metadata entry of a publication as the attach dialog lists it: the entry and its parent
    /// (the keys an attach sends back) and its metadata names and values.
    /// </summary>
    public interface IMetadataCollection
    {
        long EntryKey { get; }
        long ParentEntryKey { get; }
        string Name { get; }
        string Category { get; }
        IDictionary<string, string> Metadata { get; }
    }
}
