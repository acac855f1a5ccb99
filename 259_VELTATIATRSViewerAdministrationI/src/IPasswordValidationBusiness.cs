using System.Collections.Generic;

namespace VELTATIA.TRS.Viewer.Administration.Interface
{
    public interface IPasswordValidationBusiness
    {
        List<string> GetValidationErrors();
        void AddValidationErrors(string error);
    }
}
