/*
 * Lists the known dossier types and packs a repository key and a dossier type key into one long,
 * as repository times 4 plus type. Helpers unpack the packed value: the low two bits give the
 * type, and the rest gives the repository.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VELTATIA.TRS.Viewer.Entity
{
    public class DossierType
    {
        public long Key { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// These Dossier Type must be match with DB, "Dossier_Type" bellow is matched with DB table [DossierType]
        /// </summary>
        private static readonly List<DossierType> _knowDossierTypes = new List<DossierType>{
            new DossierType{ Key=1, Name="eCTD"},
            new DossierType{ Key=2, Name="Non-eCTD"},
            new DossierType{ Key=3, Name="eCTD4"},
            new DossierType{ Key=4, Name="EAEU"}
        };
        /// <summary>
        /// Returns the shared static list itself, not a copy, so any change a caller makes to it is
        /// seen by every later call.
        /// </summary>
        public static List<DossierType> GetAllDossierType()
        {
            return _knowDossierTypes;
        }

        /// <summary>
        /// Matching is exact and case-sensitive, and an unknown name gives 0, which no known type
        /// uses.
        /// </summary>
        public static long GetKeyFromName(string name)
        {
            var dos = GetAllDossierType().FirstOrDefault(dt => dt.Name == name);
            return dos != null ? dos.Key : 0;
        }

        /// <summary>
        /// Looks the name up the same way as GetKeyFromName, then packs it; an unknown name gives 0
        /// rather than a packed key.
        /// </summary>
        public static long GetCombinedKeyFromName(string name, long repositoryKey)
        {
            var dt = GetAllDossierType().FirstOrDefault(dt => dt.Name == name);
            if (dt != null)
            {
                return AddRepository(repositoryKey, dt.Key);
            }
            return 0;
        }

        /// <summary>
        /// Example: repository 5 with eCTD (key 1) gives 5*4+1 = 21.
        /// </summary>
        public static long AddRepository(long repositoryKey, long dossierTypeKey)
        {
            long combinedKey = repositoryKey * 4 + dossierTypeKey;
            return combinedKey;
        }

        /// <summary>
        /// Takes the type from the low two bits first. EAEU has key 4, whose low bits are 0, so in
        /// that case the name supplies the type, matched case-insensitively after trimming.
        /// Example: repository 5 with EAEU packs to 24; with the name EAEU this gives (24-4)/4 = 5.
        /// </summary>
        public static long GetRepositoryKey(long dossierTypeKey, string dossierType)
        {
            var typeKey = GetDossierTypeKey(dossierTypeKey);
            if (typeKey == 0 && !string.IsNullOrEmpty(dossierType))
            {
                var type = _knowDossierTypes.FirstOrDefault(e => e.Name.ToLower().Equals(dossierType.ToLower().Trim()));
                if (type != null)
                    typeKey = type.Key;
            }
            return (dossierTypeKey - typeKey) / 4;
        }

        /// <summary>
        /// Keeps only the two low bits, so the result lies from 0 to 3; for example, 21 &amp; 3 =
        /// 1.
        /// </summary>
        public static long GetDossierTypeKey(long dossierTypeKey)
        {
            return dossierTypeKey & 3;
        }
    }
}
