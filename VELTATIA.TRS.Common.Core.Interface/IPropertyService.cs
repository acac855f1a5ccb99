/*
 * Combines a service, disposal and the IProperties store, adding a read-only configuration
 * directory path.
 */
using System;
using VELTATIA.TRS.Common.Logging.Interface;


namespace VELTATIA.TRS.Common.Core.Interface
{
	public interface IPropertyService : IService, System.IDisposable, IProperties
	{
		string ConfigDirectory { get; }
	} //end IPropertyService
} //end namespace VELTATIA.TRS.Common.Core.Interface
