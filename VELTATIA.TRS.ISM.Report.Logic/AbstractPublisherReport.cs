using System;
using System.Collections.Generic;
using System.Linq;
using Unity;
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.ISM.Report.Logic
{
    /// <summary>
    /// Base of the Publisher reports; the publications the user is granted are read once and
    /// cached per report instance.
    /// </summary>
    public abstract class AbstractPublisherReport : AbstractReportItem
    {
        private IDictionary<long, IPublication> _grantedPublications;

        public override string Product => "Publisher";

        [Dependency]
        public Func<IGrantedPublications> CreateGrantedPublications { get; set; }

        /// <summary>
        /// Set by a report when its publication criterion is "[ALL]", so rows of publications the
        /// user is not granted are dropped.
        /// </summary>
        protected bool IsAllPublications { get; set; } = false;

        /// <summary>
        /// Name of every publication the logged-in user is granted, by publication key.
        /// </summary>
        protected IDictionary<long, string> GrantedPublications => Granted.ToDictionary(p => p.Key, p => p.Value.Name);

        private IDictionary<long, IPublication> Granted
        {
            get
            {
                if (_grantedPublications == null)
                {
                    _grantedPublications = new Dictionary<long, IPublication>();
                    var granted = CreateGrantedPublications?.Invoke()?.GetGrantedPublications(ServiceHelper.LoginService.User, true, true);
                    if (granted != null)
                    {
                        foreach (var publication in granted.OfType<IGrantedPublications>().Select(g => g.Publication).Where(p => p != null))
                            _grantedPublications[publication.ID] = publication;
                    }
                }
                return _grantedPublications;
            }
        }

        /// <summary>
        /// The granted publication names, sorted, the prefix entry first.
        /// </summary>
        protected IEnumerable<string> GetPublicationList(string prefix = ReportUtility.All)
        {
            return ReportUtility.StringList(false, prefix, Granted.Values.Select(p => p.Name).OrderBy(n => n, StringComparer.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The volume names of a granted publication, the prefix entry first; none for "[ALL]" or
        /// a publication the user is not granted.
        /// </summary>
        protected IEnumerable<string> GetVolumeList(string publicationName, string prefix = ReportUtility.All)
        {
            var publication = Granted.Values.FirstOrDefault(p => string.Equals(p.Name, publicationName, StringComparison.Ordinal));
            var volumes = publication?.Volumes?.Values.OfType<IVolume>().Select(v => v.Name) ?? Enumerable.Empty<string>();
            return ReportUtility.StringList(false, prefix, volumes);
        }
    }
}
