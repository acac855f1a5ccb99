/*
 * Supplies this region's name, its regional file name and the application-number check used by the
 * shared regional DTD logic. The class stays abstract, so a concrete subclass still has to be
 * created.
 */
using VELTATIA.TRS.Common.Configuration.Base;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using VELTATIA.TRS.eCTD.Placeholder.Interface;
using VELTATIA.TRS.eCTD.Region.Core.Base.Interface;
using VELTATIA.TRS.eCTD.Region.Core.Base.Logic;
using Unity;

namespace VELTATIA.TRS.eCTD.Region.Thailand.Base.Logic
{
	public abstract class ClientRegionDtd : VELTATIA.TRS.eCTD.Region.Core.Base.Logic.ClientRegionDtd
	{
		public override string Name => "th";
		public override string FileNameWithoutExtension => "th-regional";
		public override bool IsValidApplicationId(string napplication, out string validFormat, string seqNumber = null)
		{
			validFormat = "{0} must be made up of a letter and seven digits.";
			// The value must be exactly eight characters with a letter first. For example,
			// "A1234567" passes, while "AB123456" fails at index 1 in the loop below. validFormat
			// is set before any check, and seqNumber is not read.
			if (napplication.Length != 8 || !char.IsLetter(napplication[0]))
				return false;
			for (int i = 1; i < napplication.Length; i++)
			{
				if (!char.IsDigit(napplication[i]))
					return false;
			}

			return true;
		}

	}
}
