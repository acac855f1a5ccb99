/*
 * Builds valid object names and checks whether an object can be created in a folder. It is
 * disposable, so callers release it when done.
 */
using System;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.WCF.DMS.Repository.Interface
{
    public interface IDmsUtility : IDisposable
    {
        string GetValidObjectName(string endpointName, string orgName, bool isFile, char replaceWith);
        CreatableStatus IsCreatableInFolder(DmsFolder dmsFolder, string objName, bool isFile, string dosExtension);
    }
}
