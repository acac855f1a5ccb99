/*
 * Pairs a list of validation records with an error message; both start null.
 */
using System.Collections.Generic;

namespace VELTATIA.TRS.Viewer.Ectd.Entity
{
    public class ValidateSubmissionRes
    {
        public List<ValidateSubmission> ValidateSubmissions { get; set; }
        public string ErrorMessage { get; set; }
    }
}
