/*
 * Declares an indication item with name, folder name, type and a free Tag object, plus members
 * that read indications from a node group and create, look up or test them there. GetIndications
 * returns a typed array, while GetListIndications returns a non-generic ArrayList from the same
 * input type.
 */
using System.Collections;
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.Common.ICH.Base.Interface
{
    public interface IIndication
    {
        string[] TemplateNodeIds { get; }
        string Name { get; set; }
        string FolderName { get; set; }
        object Tag { get; set; }
        string TypeICH { get; set; }
        IIndication[] GetIndications(INodeGroup ichNodeGroup);
        string GetFolderNameByHref(string href);
        ArrayList GetListIndications(INodeGroup ichNodeGroup);
        void CreateIndications(IIndication[] indications, INodeGroup ichNodeGroup);
        void CreateIndications(IIndication[] indications, INodeGroup ichNodeGroup, string userName);
        bool IsIndicationExists(IIndication newIndication, INodeGroup ichNodeGroup);
        string GetIndicationFolderName(string indication, INodeGroup ichNodeGroup);
        IFolderObject GetIndicationFolder(ISubmission submission, IFolderObject targetFolder, string indicationTitle);
    }
}
