/*
 * A disposable worker process that clones its Publication and reports the outcome as a
 * WorkerProcessStatus. It also creates volume nodes from an original id and walks table entry
 * collections.
 */
using System;
using System.Collections;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Job.Interface;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Interface
{
    public interface ICloneWorker : IWorkerProcess, IDisposable
    {
        IPublication Publication { get; set; }

        WorkerProcessStatus Clone();

        bool MigrateVLM { get; set; }

        void CreateVolumeNodes(long origId);

        void RecurseTableEntries(System.Collections.CollectionBase tbEntryCollection, bool isOrig);

    }
}
