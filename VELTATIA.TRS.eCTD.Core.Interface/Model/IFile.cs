/*
 * A file model with a read-only id, plus a checksum and a last write time that can both be set.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace VELTATIA.TRS.eCTD.Core.Interface.Model
{
    public interface IFile
    {
        long Id { get; }
        string Checksum { get; set; }
        DateTime LastWriteTime { get; set; }
    }
}
