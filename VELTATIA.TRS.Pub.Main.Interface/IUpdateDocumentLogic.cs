/*
 * Contract that takes a list of nodes and an update type and returns untyped hashtables: one of
 * DMS files to update and one of nodes to update.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Pub.Framework.Interface.Enums;
using DocumentUpdateTypes = VELTATIA.TRS.Pub.Framework.Interface.Enums.DocumentUpdateTypes;

namespace VELTATIA.TRS.Pub.Main.Interface
{
    public interface IUpdateDocumentLogic
    {
        Hashtable GetDmsFilesToUpdate(IList<IPubNode> nodesCollection, DocumentUpdateTypes updateType);

        Hashtable GetNodesToUpdate(IList<IPubNode> nodesCollection, DocumentUpdateTypes docUpdateType);
    }
}
