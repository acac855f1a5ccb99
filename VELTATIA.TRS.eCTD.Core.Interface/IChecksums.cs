/*
 * Declares a disposable store of checksums keyed by href. It is filled one pair at a time or from
 * another store, and read per leaf or as a whole StringDictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;

namespace VELTATIA.TRS.eCTD.Core.Interface
{
    using ILeaf = VELTATIA.TRS.eCTD.Core.Interface.Agents.ILeaf;

    public interface IChecksums : IDisposable
    {
        string GetChecksum( ILeaf leaf );
        void AddRange( IChecksums checksums );
        void Add( string href, string checksum );
        StringDictionary ChecksumDictionary { get; }
    }
}
