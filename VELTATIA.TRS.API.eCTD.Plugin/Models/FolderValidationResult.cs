/*
 * Collects error keys from a folder check: IsValid stays true until AddError adds the first key,
 * and JsonFilePaths starts as an empty array rather than null.
 */
using System.Collections.Generic;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    public class FolderValidationResult
    {
        public bool IsValid => !HasErrors;
        public bool HasErrors => Errors.Count > 0;

        public void AddError(string errorKey)
        {
            Errors.Add(errorKey);
        }

        public List<string> Errors { get; } = new List<string>();
        public string[] JsonFilePaths { get; set; } = new string[]{};
    }
}
