/*
 * Ties the Europe base validation client to version 3.1.1 by returning the BaseRegionDtd constants
 * from its version overrides.
 */
using System;
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.Validation.Region.Europe.V3_1_1.Logic
{
    public class ValClientRegionDtd : VELTATIA.TRS.Validation.Region.Europe.Base.Logic.ValClientRegionDtd
    {
		public override string RegionDTDVersion =>  BaseRegionDtd.RegionDTDVersion;

		/// <summary>
		/// The schema version is the two-part "3.1", unlike the three-part DTD version "3.1.1".
		/// </summary>
		public override string DTDSchemaVersion => BaseRegionDtd.RegionShemaDTDVersion;

		public override int GuidanceNumber => BaseRegionDtd.GuidanceNumber;

		public override IMetadataVariable MetadataVariable => throw new NotImplementedException();

		public override void Dispose()
		{
		}
	}
}
