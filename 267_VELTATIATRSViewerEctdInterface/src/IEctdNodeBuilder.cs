using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Ectd.Region.US.Entity;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using VELTATIA.TRS.Viewer.Utilities;

namespace VELTATIA.TRS.Viewer.Ectd.Interface
{
    public interface IEctdNodeBuilder
    {
        void BuildNodeForSubmission(Submission submission, string view, bool isTOCView, List<LeafNode> treeNodes, LeafNode currentNode);
        LeafNode BuildLeafNode(Leaf leafNode, Submission submission, LeafNode currentNode, List<LeafNode> treeNodes);
    }
}
