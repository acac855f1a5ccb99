/*
 * Access rights as uint bit flags, where several names share one bit (ReadData and ListDirectory
 * are both 1) and some members are OR-combinations of others.
 */
using System;

namespace VELTATIA.TRS.WCF.DMS.Domain
{
    [Flags]
    public enum DmsRights : uint
    {
        ListDirectory = 1,
        ReadData = 1,
        CreateFiles = 2,
        WriteData = 2,
        CreateDirectories = 4,
        AppendData = 4,
        ReadExtendedAttributes = 8,
        WriteExtendedAttributes = 16,
        ExecuteFile = 32,
        Traverse = 32,
        DeleteSubdirectoriesAndFiles = 64,
        ReadAttributes = 128,
        WriteAttributes = 256,
        /// <summary>
        /// Write is 2|4|16|256, the four write bits, and Modify is ReadAndExecute (Read plus 32) OR
        /// Write OR Delete.
        /// </summary>
        Write = 278,
        Delete = 65536,
        ReadPermissions = 131072,
        Read = 131209,
        ReadAndExecute = 131241,
        Modify = 197055,
        ChangePermissions = 262144,
        TakeOwnership = 524288,
        Synchronize = 1048576,
        Version = 16908425,
        FullControl = 4294967295,
    }
}
