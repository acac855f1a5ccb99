using System.Collections.Generic;

namespace VELTATIA.TRS.Viewer.Administration.Interface
{
    public interface IPasswordValidationBusiness
    {
        /// <summary>Runs the password rules; false when one fails (its error is kept).</summary>
        bool Validate();

        List<string> GetValidationErrors();
        void AddValidationErrors(string error);
    }
}
