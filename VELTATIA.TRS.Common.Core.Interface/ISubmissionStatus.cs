/*
 * Declares a submission status with an id and two instance properties, New and Import, that return
 * status objects.
 */
using VELTATIA.TRS.Common.Data.Interface;
using System;

namespace VELTATIA.TRS.Common.Core.Interface
{
    public interface ISubmissionStatus : IIdObject, IDisposable
	{
        ISubmissionStatus New { get; }
        ISubmissionStatus Import { get; }
    }
}
