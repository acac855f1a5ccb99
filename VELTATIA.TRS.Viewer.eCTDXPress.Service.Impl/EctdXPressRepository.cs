/*
 * Gives an eCTD processor the raw regional and ICH node groups of one submission, taken from the
 * list that eCTDXPress returned. Matches are made by sequence number or by submission key, with a
 * linear search over the list given at construction. The ELNEREN entry points always throw
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Common.Data.Domain.EctdApplicationInteraction;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Ectd.Interface;
using VELTATIA.TRS.Viewer.Plugin;

namespace VELTATIA.TRS.Viewer.eCTDXPress.Service.Impl
{
    using ELNEREN = VELTATIA.TRS.Viewer.Ectd.Entity.ELNEREN;

    /// <summary>
    /// The sources of a dossier in progress, as eCTDXPress sent them: the regional and ICH node
    /// groups of each submission, found by sequence number. eCTDXPress sends no ELNEREN files.
    /// </summary>
    public class EctdXPressRepository : IEctdRepository
    {
        private readonly IList<SubmissionInteraction> _submissions;

        public EctdXPressRepository(IList<SubmissionInteraction> submissions)
        {
            // A null list becomes an empty one, so every lookup simply finds nothing.
            _submissions = submissions ?? new List<SubmissionInteraction>();
        }

        public object GetIchSource(Submission submission, EctdApplication application)
        {
            return Find(submission)?.IchNodeGroup;
        }

        public object GetRegionSource(Submission submission, EctdApplication application)
        {
            return Find(submission)?.RegionalNodeGroup;
        }

        public object GetElnerenSource(ELNEREN elnerenContent)
        {
            throw new NotSupportedException("eCTDXPress sends no ELNEREN files.");
        }

        public ICacheManager GetCacheManager()
        {
            // Resolved again on every call, under a fixed cache name and this type's full name.
            return DIContainerAccess.Instance.Resolve<ICacheFactory>().GetCacheManager("EctdXPressRepository", typeof(EctdXPressRepository).FullName);
        }

        public void DownLoadElnerenFile(ELNEREN elnerenContent)
        {
            throw new NotSupportedException("eCTDXPress sends no ELNEREN files.");
        }

        private SubmissionInteraction Find(Submission submission)
        {
            // The first entry whose sequence number or submission ID matches wins; with no match,
            // both source getters return null.
            return _submissions.FirstOrDefault(s => s.SequenceNumber == submission.SequenceNumber || s.SubmissionID == submission.EctdSubmissionKey);
        }
    }
}
