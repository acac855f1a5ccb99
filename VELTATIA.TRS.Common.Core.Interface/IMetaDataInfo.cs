/*
 * Holds one metadata item's name, value and version; Order is read-only here.
 */
using System;

namespace VELTATIA.TRS.Common.Core.Interface
{
    public interface IMetaDataInfo
    {
        string Name { get; set; }

        string Value { get; set; }

        long Order { get; }

        string Version { get; set; }
    }
}
