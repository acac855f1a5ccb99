using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.Common.Core.Logic
{
    public class PubFromEctdWorkerLogic :IPubFromEctdWorker
    {


        #region "Class Implementation : IPubFromEctdWorker"
        public virtual string CorrectPackageLeafletTemplateNodeId(string elementName, string folderTemplateNodeId)
        {
           // Returns the element name unchanged, whatever folder template node id is passed.
           return elementName;
        }
        #endregion        
    }
}
