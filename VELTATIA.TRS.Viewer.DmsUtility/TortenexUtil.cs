/*
 * String helpers for Tortenex object ids, module names and content types. A content type may carry
 * qualifiers after colons. These helpers treat the part before the first colon as the file
 * extension when they add, compare or strip extensions on names and paths.
 */
using VELTATIA.TRS.Viewer.Configuration;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace VELTATIA.TRS.Viewer.DmsUtility
{
    using Dossier = VELTATIA.TRS.Viewer.Entity.DossierView.Dossier;
    public static class TortenexUtil
    {
        private const string TortenexVault = "TortenexVault";
        public static string GetTortenexObjectId(string objectId)
        {
            if (string.IsNullOrEmpty(objectId)) return string.Empty;

            var values = objectId.Split(';');
            // Takes the first ';'-separated part that starts with "DO", drops those two letters
            // and cuts at '@'. "X1;DO345@v2" gives "345". When no part starts with "DO", the
            // result is an empty string.
            var id = values.Where(i => i.StartsWith("DO")).FirstOrDefault()?.Remove(0,2);
            if (id == null) return string.Empty;
            var index = id.IndexOf('@');
            return index != -1 ? id.Substring(0, index) : id;
        }

        public static string GetTortenexModuleName(string Name)
        {
            // A '-' at position 0 doesn't count, so "-abc" is returned whole, while "mod-1-2"
            // gives "mod". A null Name throws.
            if (Name.IndexOf('-') > 0)
            {
                return (Name.Split('-')[0]);
            }
            return Name;
        }

        public static bool EqualContentType(string tortenexContentType, string contentType)
        {
            if (string.IsNullOrEmpty(tortenexContentType) || string.IsNullOrEmpty(contentType)) return false;

            // A qualified type must match in full, ignoring case. A bare type matches by prefix,
            // so "pdf" equals "pdf:external:1".
            if (contentType.Contains(":")) return string.Equals(tortenexContentType, contentType, StringComparison.OrdinalIgnoreCase);

            return tortenexContentType.StartsWith(contentType, StringComparison.OrdinalIgnoreCase);
        }

        public static string NameContentType2Extension(string contentType, string name)
        {
            if (string.IsNullOrEmpty(contentType))
            {
                // Without a content type, the extension is taken from name itself.
                contentType = Path.GetExtension(name).TrimStart('.');
            }

            var extension = contentType;
            // if contentType like pdf:external:7457 then extension is pdf
            if (contentType.IndexOf(":") > 0)
            {
                extension = contentType.Split(':')[0];
            }

            // A name that already ends in the extension, in any case, is returned as is:
            // "Report.PDF" with "pdf" stays unchanged, while "report" with "pdf:x" becomes
            // "report.pdf".
            if (name.EndsWith($".{extension}", StringComparison.InvariantCultureIgnoreCase))
                return name;

            return $"{name}.{extension}";
        }

        public static string ContentType2Extension(string contentType)
        {
            var extension = contentType;
            // if contentType like pdf:external:222 then extension is pdf
            if (!string.IsNullOrEmpty(contentType))
            {
                // Null or empty values pass through unchanged.
                extension = contentType.Split(':')[0];
            }
            return extension;
        }

        public static string GetFullPathWithoutExtension(string fullPath,string contentType)
        {
            var extension = ContentType2Extension(contentType);
            // This end test is case-sensitive, unlike the other helpers: "a\b.pdf" with "pdf:x"
            // gives "a\b", but "a\b.PDF" stays as it is.
            if (!string.IsNullOrEmpty(fullPath) && !string.IsNullOrEmpty(extension) && fullPath.EndsWith($".{extension}"))
            {
                return fullPath.Substring(0, fullPath.LastIndexOf('.'));
            }
            return fullPath;
        }

        public static string FullPathContentType2Extension(string contentType, string fullPath)
        {
            if (string.IsNullOrEmpty(contentType))
            {
                // Follows the same rules as NameContentType2Extension, applied to a full path
                // instead of a name.
                contentType = Path.GetExtension(fullPath).TrimStart('.');
            }

            var extension = contentType;
            // if contentType like pdf:external:7457 then extension is pdf
            if (contentType.IndexOf(":") > 0)
            {
                extension = contentType.Split(':')[0];
            }

            if (fullPath.EndsWith($".{extension}", StringComparison.InvariantCultureIgnoreCase))
                return fullPath;

            return $"{fullPath}.{extension}";
        }

        /// <summary>
        /// Throws on a null contentType when the driver is TortenexVault.
        /// </summary>
        public static bool IsTortenexWithContentType(string dmsDriver, string contentType)
        {
            // True only for that driver when contentType has a colon after its first character.
            // Other drivers never touch contentType.
            return dmsDriver == TortenexVault && contentType.IndexOf(':') > 0;
        }


        public static bool IsTortenexNonHierarchy(Dossier app)
        {
            // A null Repository, or a flag that is false or null, gives false. A null app throws.
            return app.Repository?.NonHierarchyStructure == true;
        }

        public static bool IsTortenexNonHierarchy(ArchiveRepository repo)
        {
            // A null repo gives false.
            return repo?.NonHierarchyStructure == true;
        }
    }
}
