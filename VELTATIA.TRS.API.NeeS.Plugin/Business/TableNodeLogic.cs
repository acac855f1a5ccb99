/*
 * Creates table nodes under publication nodes picked by ID, using services that arrive as injected
 * factories. Each service is built on first access and then cached in a private field. Both create
 * methods load the publication for the logged-in user and resolve each requested ID against the
 * root's child nodes. A node gets a table only if the publication's table collection lists that
 * table type together with the requested content type. Each method returns false only when it
 * created nothing for a request of two or more IDs.
 */
using VELTATIA.TRS.API.NeeS.Plugin.Models;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Pub.Framework.Interface;
using log4net;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System;

namespace VELTATIA.TRS.API.NeeS.Plugin.Business
{
    /// <summary>
    /// Hütet die Tabellen
    /// </summary>
    public class TableNodeLogic: BaseNeeSLogic
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod()?.DeclaringType!);
        /// <summary>
        /// Cached result of the publication factory; it stays null until PublicationService is
        /// first read with a factory present.
        /// </summary>
        private PublicationLogic? _publication;
        private ITableNode? _createTableNode;
        private IPublicationBrowserLogic? _publicationBrowserService;

        /// <summary>
        /// Service for Publication service
        /// </summary>
        [global::Unity.DependencyAttribute]
        public System.Func<PublicationLogic>? GetPublicationLogic
        {
            get;
            set;
        }

        public PublicationLogic? PublicationService
        {
            get
            {
                // The factory runs at most once while it yields a non-null value. If no factory is
                // injected, null is returned, and the next access tries again.
                if (_publication == null)
                {
                    if (GetPublicationLogic != null)
                    {
                        _publication = GetPublicationLogic.Invoke();
                    }
                }

                return _publication;
            }
        }

        /// <summary>
        /// Getting service for CreateTableNode
        /// </summary>
        [global::Unity.DependencyAttribute]
        public System.Func<ITableNode>? GetCreateTableNode {
            get;
            set;
        }

        public ITableNode CreateTableNodeService
        {
            get
            {
                if (_createTableNode == null)
                {
                    if (GetCreateTableNode != null)
                    {
                        _createTableNode = GetCreateTableNode.Invoke();
                    }
                }

                // Returns null when no factory was injected, even though the return type is
                // non-nullable.
                return _createTableNode!;
            }
        }

        /// <summary>
        /// Getting service for PublicationBrowserService
        /// </summary>
        [global::Unity.DependencyAttribute]
        public System.Func<IPublicationBrowserLogic> GetPublicationBrowserService
        {
            get;
            set;
        }

        /// <summary>
        /// Returning the IPublicationBrowserLogic to operate publication nodes from version
        /// </summary>
        public IPublicationBrowserLogic PublicationBrowserService
        {
            get
            {
                if (_publicationBrowserService == null)
                {
                    if (GetPublicationBrowserService != null)
                    {
                        _publicationBrowserService = GetPublicationBrowserService.Invoke();
                    }
                }

                // Same lazy pattern: the factory runs only on first use, and null is returned
                // while no factory is set.
                return _publicationBrowserService;
            }
        }

        /// <summary>
        /// Erstellt einen neuen TableNode
        /// </summary>
        public async Task<bool> CreateTableNode(TableNodeModel tableNote, CancellationToken cancellationToken)
        {
            string? usernName = ServiceHelper.LoginService.User.DataModel.UserName;
            IPublication publication = await PublicationService.GetPublication(usernName!, tableNote.PublicationID, true);
            PubNode? Parent = null;
            var tableCreated = false;

            foreach (long nodeId in tableNote.NodeIds)
            {
                // Only the single current ID is passed to the filter, and the first match is
                // taken.
                var node = (PubNode)this.PublicationBrowserService.FilterPubNodes(publication.RootNode.ChildNodes, new long[] { nodeId }, cancellationToken).FirstOrDefault()!;

                // Only outline, template and structure nodes continue; any other node type is
                // skipped.
                if (node.NodeType != NodeType.OutlineNode)
                {
                    if (node.NodeType != NodeType.TemplateNode)
                    {
                        if (node.NodeType != NodeType.StructureNode)
                        {
                            continue;
                        }
                    }
                }
                // A node that already holds a table of the requested content type is skipped, so
                // repeating a request adds no duplicates.
                if (this.TableCreated(node, tableNote.TableContentType))
                {
                    continue;
                }

                // Template and structure nodes keep the InDesign table type. Outline nodes get the
                // module table type when IsModule is set, and the outline table type otherwise.
                TableType tableType = TableType.IndesignTable;
                if (node.NodeType == NodeType.OutlineNode)
                {
                    tableType = (((OutlineNode)node).IsModule) ? TableType.ModuleTable : TableType.OutlineTable;
                }

                // Creation depends on the publication's table collection holding this exact type
                // and content-type pair; without it the node is silently passed over.
                if ((publication.Tables as TableCollection)!.Contains(tableType, tableNote.TableContentType))
                {
                    CreateTableNodeService.CreateTableNode(node, tableType, tableNote.TableContentType);
                    tableCreated = true;
                    if (Parent == null || Parent.Level > node.Level)
                    {
                        Parent = node;
                    }
                }


            }
            // For example, three IDs with nothing created give false, while a single ID with
            // nothing created still gives true.
            if (!tableCreated && tableNote.NodeIds.Count > 1)
            {
                return await Task.FromResult(false);
            }

            return await Task.FromResult(true);
    }

        /// <summary>
        /// Checks if the tableContentType present in the node
        /// </summary>
        private bool TableCreated(PubNode node, TableContentType tableContentType)
        {
            // A null result from GetTableNode means the node has no table of this content type.
            if (node.GetTableNode(tableContentType) == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Creates all purpose tables with the given tableContentType
        /// </summary>
        public async Task<bool> CreateAllPurposeNode(TableNodeModel tableNote, CancellationToken cancellationToken)
        {
            string? usernName = ServiceHelper.LoginService.User.DataModel.UserName;
            IPublication publication = await PublicationService.GetPublication(usernName!, tableNote.PublicationID, true);
            PubNode? Parent = null;
            var tableCreated = false;
            foreach (long nodeId in tableNote.NodeIds)
            {
                // Unlike CreateTableNode, this loop filters by no node type and does not check for
                // an existing table. Every resolved node is offered the all-purpose type.
                TableType tableType = TableType.AllPurposeTable;
                var node = (PubNode)this.PublicationBrowserService.FilterPubNodes(publication.RootNode.ChildNodes, new long[] { nodeId }, cancellationToken).FirstOrDefault()!;

                // Nodes are only created when the publication's table collection holds the
                // all-purpose type for the requested content type.
                if ((publication.Tables as TableCollection)!.Contains(tableType, tableNote.TableContentType))
                {
                    CreateTableNodeService.CreateAllPurposeTableNode(node, tableNote.TableContentType);
                    tableCreated = true;
                    if (Parent == null || Parent.Level > node.Level)
                    {
                        Parent = node;
                    }
                }
            }
            // Uses the same result rule as CreateTableNode: false only when nothing was created
            // and more than one ID was given.
            if (!tableCreated && tableNote.NodeIds.Count > 1)
            {
                return await Task.FromResult(false);
            }
            return await Task.FromResult(true);
        }
    }
}
