/*
 * Widget data for one dossier: product and application ids, the application name, sequences,
 * region, pin state, date, icon classes, repository type and latest submission status. The type
 * also nests lists of itself for recent and pinned entries, which the constructor creates empty.
 * Since each child builds its own two lists as well, a tree of these carries empty lists at every
 * level.
 */
using System;
using System.Collections.Generic;

namespace VELTATIA.TRS.API.Core.Models
{
    public class DossiersWidgetModel
    {
        public DossiersWidgetModel()
        {
            RecentDossiersWidgetModel = new List<DossiersWidgetModel>();
            PinDossiersWidgetModel = new List<DossiersWidgetModel>();
        }

        public List<DossiersWidgetModel> RecentDossiersWidgetModel { get; set; }
        public List<DossiersWidgetModel> PinDossiersWidgetModel { get; set; }
        public int ProductId { get; set; }

        public int ApplicationKey { get; set; }

        public string ApplicationName { get; set; }

        public int Sequences { get; set; }

        public string Region { get; set; }

        public bool Pin { get; set; }

        public DateTime Date { get; set; }

        public string ProductIconClass { get; set; }

        public string PinIconClass { get; set; }

        public string RepositoryType { get; set; }

        public string LatestSubmissionStatus { get; set; }
    }
}
