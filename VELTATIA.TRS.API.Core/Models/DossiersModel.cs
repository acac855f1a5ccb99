/*
 * Holds lists of recent and pinned dossiers, both created empty in the constructor so neither is
 * null on a new instance.
 */
using System.Collections.Generic;
using VELTATIA.TRS.WCF.DB.Objects;

namespace VELTATIA.TRS.API.Core.Models
{
    public class DossiersModel
    {
        public DossiersModel()
        {
            RecentDossiers = new List<RecentDossiersModel>();
            PinDossiers = new List<PinDossiersModel>();
        }

        public List<RecentDossiersModel> RecentDossiers { get; set; } 
        public List<PinDossiersModel> PinDossiers { get; set; }
    }
}
