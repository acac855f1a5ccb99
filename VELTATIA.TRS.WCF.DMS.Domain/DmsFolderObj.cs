/*
 * Adds no members and serves as the shared DmsObject base for files, folders and compound
 * documents.
 */
using System.Runtime.Serialization;

namespace VELTATIA.TRS.WCF.DMS.Domain
{
    [KnownType(typeof(DmsFile))]
    [KnownType(typeof(DmsFolderInfo))]
    [KnownType(typeof(DmsFolder))]
    [KnownType(typeof(DmsCompound))]
    [DataContract(IsReference = true)]
    public class DmsFolderObj : DmsObject
    {
    }
}
