using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.WCF.DMS.Repository.Interface
{
    public interface IDmsUtility
    {
        string GetValidObjectName(string endpointName, string orgName, bool isFile, char replaceWith);
        CreatableStatus IsCreatableInFolder(DmsFolder dmsFolder, string objName, bool isFile, string dosExtension);
    }
}
