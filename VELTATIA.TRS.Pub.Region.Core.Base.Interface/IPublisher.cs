/*
 * Publishes, exposes the DMS output folder, deletes old temp files, and is disposable.
 */
using System;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Interface
{
    public interface IPublisher : IDisposable
    {
        // this is the output folder
        DmsFolder OutputFolder { get; }

        bool Publish();

        void DeleteOldTemps();
    }
}
