using System.Collections.Generic;
using VELTATIA.TRS.Viewer.Administration.Entity;
using VELTATIA.TRS.Viewer.Administration.Logic.Security;

namespace VELTATIA.TRS.Viewer.Administration.Interface
{
    public interface IPasswordValidationBusiness
    {
        List<string> GetValidationErrors();
        void AddValidationErrors(string error);
    }
}
