/*
 * Cached checksum record for a DMS rendition, with nullable key, creation and write times and
 * length plus the checksum string; GetCachedChecksumInfo finds it from an IDmsRendition.
 */
using System;
namespace VELTATIA.TRS.Common.Core.Interface
{
	/// <summary>
	/// ICachedChecksumInfo object.
	/// </summary>
	public interface ICachedChecksumInfo : Common.Data.Interface.IWCFObject<global::VELTATIA.TRS.Common.Data.Domain.VelvovoCachedchecksum>
	{
		long? DmsRenditionKey {get;set;}
		DateTime? CreationTime {get;set;}
		DateTime? LastWriteTime {get;set;}
		long? Length {get;set;}
		string Checksum {get;set;}
		ICachedChecksumInfo GetCachedChecksumInfo(IDmsRendition dmsRendition);
	}
}
