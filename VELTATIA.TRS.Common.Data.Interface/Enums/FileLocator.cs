/*
 * Says where a file's content is kept, as used by IFileObject.FileLocator; values run from Db at 0
 * to Document at 23, so Db is the default.
 */
using System;

namespace VELTATIA.TRS.Common.Data.Interface.Enums
{
    [Serializable]
    public enum FileLocator
    {
        Db,
        Volume,
        DmsObject,
        DMS,
        Metac,
        Native_Side,
        Referenced,
        Internal,
        Data,
        Reference,
        NONE,
        ISODMS,
        Unknown,
        Local,
        File,
        External,
        FileSystem,
        Disk,
        StoredInDms,
        Clob,
        Unmanaged,
        ExternalFile,
        XMetaDb,
        Document
    }
}
