/*
 * Checks a content type against a source content and file name; disposable.
 */
using System;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.WCF.DMS.Repository.Interface
{
    public interface IDmsValidation : IDisposable
    {
        bool IsValidContentType(DmsContent sourceContent, string fileName, string contentType);
    }
}
