/*
 * Contract for the outline of one dossier kind: GetUrlRepository answers an ApiResult for a node
 * of the application, and InitailApplicationTree builds the tree as LeafNode items from the view
 * type, current sequence, selected node and sequence tree, with the language code and TOC flag
 * optional.
 */
using System.Collections.Generic;
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.Viewer.Plugin.Models.NodeAttribute;
using VELTATIA.TRS.API.Viewer.Plugin.Models.OutlineTree;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Entity.DossierView;

namespace VELTATIA.TRS.API.Viewer.Plugin.Business.Outline
{
    /// <summary>
    /// The outline builder of one dossier kind (eCTD, eCTD 4, EAEU).
    /// </summary>
    public interface IOutlineBusiness
    {
        ApiResult GetUrlRepository(EctdApplication eCTDApp, NodeAttributeModel currentNode);

        List<LeafNode> InitailApplicationTree(EctdApplication eCTDApp, string viewtype, string currentSequence,
            LeafNode selectedNode, List<LeafNode> sequenceTree, OutlineModel result, string langcode = "", bool isTOC = false);
    }
}
