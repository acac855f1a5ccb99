using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Entity.DossierView;

namespace VELTATIA.TRS.Viewer.Ectd.Interface
{
    public interface IEctdNodeBuilder
    {
        void BuildNodeForSubmission(Submission submission, string view, bool isTOCView, List<LeafNode> treeNodes, LeafNode currentNode);
        LeafNode BuildLeafNode(Leaf leafNode, Submission submission, LeafNode currentNode, List<LeafNode> treeNodes);
    }
}
