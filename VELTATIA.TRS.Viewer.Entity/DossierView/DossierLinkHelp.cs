/*
 * Parses the two text forms of a dossier link, the same shapes Dossier.DossierLink builds, back
 * into keys. An Archive link yields a numeric key, and an InProgress link yields a name and a
 * connection key. GetDossierStage tells which form a string has. Parse failures come back as -1
 * and null outputs rather than exceptions.
 */
using System;
using VELTATIA.TRS.Viewer.Entity.Constant;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using System.Security.Cryptography;

namespace VELTATIA.TRS.Viewer.Entity.DossierView
{
    public class DossierLinkHelp
    {
        /// <summary>
        /// These mirror the format strings Dossier.DossierLink uses, so edit them together.
        /// </summary>
        internal const string ArchiveFormat = "DossierKey_{0}";
        internal const string InProgressFormat = "Name_{0},ConnectionKey_{1}";
        
        #region Parse DossierView link

        /// <summary>
        /// Takes everything after the first underscore, so "DossierKey_42" gives 42. The output is
        /// an int although Dossier.DossierKey is long, so a key above int.MaxValue fails int.Parse
        /// and yields -1.
        /// </summary>
        public static void ParseArchiveDossierLink(string dossierLink,out int dossierKey)
        {
            if (dossierLink.IndexOf("DossierKey_") == -1)
            {
                dossierKey = -1;
            }
            else
            {
                try
                {
                    int index = dossierLink.IndexOf("_");
                    dossierKey = int.Parse(dossierLink.Substring(index + 1, dossierLink.Length - index - 1));
                }
                catch (Exception ex)
                {
                    dossierKey = -1;
                }
            }
        }

        public static void ParseInProgressDossierLink(string dossierLink,out string appName,out int connectionKey)
        {

            // Both markers must be present here, whereas GetDossierStage accepts either one alone.
            if (dossierLink.IndexOf("Name_") == -1 || dossierLink.IndexOf(",ConnectionKey_") == -1)
            {
                
                appName = null;
                connectionKey = -1;
            }
            else
            { 
                try
                {
                    // For "Name_Foo,ConnectionKey_3" the first underscore is at 4 and the comma at
                    // 8, so the name is Substring(5, 3), "Foo". The remainder "ConnectionKey_3"
                    // gives key 3. The name ends at the first comma, so a name containing a comma
                    // comes back cut short.
                    int startNameIndex = dossierLink.IndexOf("_");
                    int endNameindex = dossierLink.IndexOf(",");
                    appName = dossierLink.Substring(startNameIndex + 1, endNameindex - startNameIndex - 1);
                    dossierLink = dossierLink.Substring(endNameindex + 1, dossierLink.Length - endNameindex - 1);
                    int index = dossierLink.IndexOf("_");
                    connectionKey = int.Parse(dossierLink.Substring(index + 1, dossierLink.Length - index - 1));
                }
                catch (Exception ex)
                {
                    appName = null;
                    connectionKey = -1;
                }
            }
        }

        public static DossierStage GetDossierStage(string dossierLink)
        {
            // The Archive marker is tested first, so a string holding both forms counts as
            // Archive. One InProgress marker is enough to return InProgress, even when the parser
            // would reject the link.
            if (dossierLink.IndexOf("DossierKey_") != -1)
            {
                return DossierStage.Archive;
            }
            else if (dossierLink.IndexOf("Name_") != -1 || dossierLink.IndexOf(",ConnectionKey_") != -1)
            {
                return DossierStage.InProgress;
            }
            else
                return DossierStage.UnKnown;
        }

        /// <summary>
        /// connectionKey is inserted as given, without checking that it is numeric.
        /// </summary>
        public static string GetInprogressDossierLink(string dossierName,string connectionKey)
        {
            return string.Format(InProgressFormat, dossierName,connectionKey);
        }
        #endregion
    }
}
