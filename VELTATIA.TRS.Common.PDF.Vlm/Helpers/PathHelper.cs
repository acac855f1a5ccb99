/*
 * Normalizes and classifies document paths that may arrive with forward slashes. It rewrites
 * destination paths into backslash form, decides whether a path is absolute, flags paths that
 * contain a double backslash or a known folder token, and joins a folder with a relative path.
 * FormatDestPath and IsUsedAbsolutePath index the first three characters directly.
 */
using VELTATIA.TRS.Common.PDF.Logic;
using VELTATIA.TRS.Common.Utility.Helper;

namespace VELTATIA.TRS.Common.PDF.Vlm.Helpers
{
    public class PathHelper
    {
        /// <summary>
        /// Example: "/C/docs/a.pdf" becomes "C:/docs/a.pdf" and then "C:\docs\a.pdf", while
        /// "/TO/a.pdf" gets a leading backslash and ends as "\\TO\a.pdf". A path starting with
        /// "../" only has its slashes swapped. Any other path needs at least three characters, or
        /// indexing throws.
        /// </summary>
        public static string FormatDestPath(string path)
        {
            if (path.StartsWith("../"))
            {
                //  nothing to do.
            }
            else if (path[0] == '/' && CharEx.IsAlphaChar(path[1]) && path[2] == '/')
            {
                path = string.Format("{0}:{1}", path[1], path.Substring(2, path.Length - 2));
            }
            else if (path[0] == '/' && CharEx.IsAlphaNumericChar(path[1]) && (path[2] == '/' || CharEx.IsAlphaNumericChar(path[2])))
            {
                path = "\\" + path;
            }
            path = path.Replace("/", "\\"); //  Replace Reference path to Acrobat standard.
            return path;
        }

        /// <summary>
        /// path needs at least three characters; "../a.pdf" and "docs\a.pdf" match none of the
        /// patterns and return false.
        /// </summary>
        public static bool IsUsedAbsolutePath(string path)
        {
            if (path[0] == '/' && CharEx.IsAlphaChar(path[1]) && path[2] == '/')
            {
                // Case of "/C/***". It's Absolute Path. 
                return true;
            }
            if (CharEx.IsAlphaChar(path[0]) && path[1] == ':' && path[2] == '\\')
            {
                // Case of "C:\***". It's Absolute Path. 
                return true;
            }
            if (path[0] == '/' && CharEx.IsAlphaNumericChar(path[1]) && (CharEx.IsAlphaNumericChar(path[2]) || path[2] == '-'))
            {
                // Case of "/TO/***". It's Absolute Path. 
                return true;
            }
            if (path[0] == '\\' && path[1] == '\\')
            {
                // Case of "\\***". It's Absolute Path. 
                return true;
            }
            // Cases exception of above conditions. It's [Not Absolute Path].  
            return false;
        }

        /// <summary>
        /// Null or blank returns false. Otherwise the path is lower-cased, so the check is
        /// case-insensitive. Example: "\\server\share\a.pdf" is true and "c:\docs\a.pdf" is false.
        /// </summary>
        public static bool IsDmsPath(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return false;
            }
            path = path.ToLower();

            // The negated AND of "not found" tests is true when any listed token is present, and
            // the trailing OR adds one more token.
            if (!(path.IndexOf(@"\\") < 0
                && path.IndexOf(@"documentum\") < 0
                && path.IndexOf(@"veevavault\") < 0
                && path.IndexOf(@"opentext\") < 0
                && path.IndexOf(@"sharepoint2010\") < 0
                && path.IndexOf(@"sharepoint2013\") < 0
                && path.IndexOf(@"sharepoint\") < 0
                && path.IndexOf(@"amazons3\") < 0)
                || path.IndexOf(@"cara\") >= 0
            )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Joins folder and relative path with a backslash and hands the result to the utility
        /// library's PathHelper for resolution. Full qualification is needed because this class has
        /// the same name.
        /// </summary>
        public static string GetFullPathFromRelativePath(string documentFolder, string relativePath)
        {
            VELTATIA.TRS.Common.Utility.Helper.PathHelper ph = new VELTATIA.TRS.Common.Utility.Helper.PathHelper();
            return ph.ResolveRelativePaths(documentFolder + "\\" + relativePath);
        }

    }
}
