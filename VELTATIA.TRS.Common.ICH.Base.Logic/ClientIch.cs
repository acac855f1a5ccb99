using System;
using System.Linq;
using VELTATIA.TRS.Common.Win.Interface;
using VELTATIA.TRS.Common.ICH.Base.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.Common.ICH.Base.Logic
{
	/// <summary>
	/// Interface for ICH Base
	/// </summary>
	public abstract class ClientIch : IClientIch
	{
		/// <summary>
		/// TRS application
		/// </summary>
		public Func<Common.Package.Interface.ITrsApplication> TrsApplication { get; set; }

		/// <summary>
		/// Make a instance of the Open object.
		/// </summary>
		public Func<IOpen> Open { get; set; }

		/// <summary>
		/// Gets the metadata variable object.
		/// </summary>
		public virtual IMetadataVariable MetadataVariable
		{
			// A new object is returned on every get.
			get { return new MetadataVariable(); }
		}

		/// <summary>
		/// Gets the Template Node ID object.
		/// </summary>
		public virtual ITemplateNodeId TemplateNodeId
		{
			get
			{
				return new TemplateNodeId();
			}
		}

		/// <summary>
		/// Judges the drop down is enable.
		/// </summary>
		/// <param name="ichVersion">the region ichVersion.</param>
		/// <returns>The value indicates whether the drop down is enable.</returns>
		public virtual bool EnableSelectICH(string ichVersion)
		{
			VersionNumberHelper comparer = new VersionNumberHelper();
			System.Collections.Generic.List<IIchDTDInfo> availableIchDtdVersion = TrsApplication().IchDtdInfos.ToList();

			foreach (IIchDTDInfo info in availableIchDtdVersion)
			{
				if (comparer.Compare(ichVersion, info.IchDTDVersion) < 0)
					return true;
			}
			return false;
		}
	}
}
