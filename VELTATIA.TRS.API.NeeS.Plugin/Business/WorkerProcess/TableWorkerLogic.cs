/*
 * Builds a table-generation worker for one publication. It loads the publication, then fills a
 * Hashtable that maps each chosen table node to a two-element bool array of [generate Word,
 * generate PDF]. It configures a TableCommand from two plugin settings and passes the command, the
 * map and the root node to an injected factory. With Prompt set, the caller's explicit node list
 * and per-node flags decide the content. Otherwise every table node on the root's NextNode chain
 * is included.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.API.NeeS.Plugin.Models;
using System;
using System.Collections;
using System.Linq;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Pub.Main.Logic.WorkerProcess;
using VELTATIA.TRS.Pub.Main.Logic.Commands;
using Unity;
using VELTATIA.TRS.API.NeeS.Plugin.Models.WorkerProcess;
using VELTATIA.TRS.Common.Data.Interface;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace VELTATIA.TRS.API.NeeS.Plugin.Business.WorkerProcess
{
    public class TableWorkerLogic : WorkerProcessBaseLogic
    {
        [Dependency]
        public Func<TableCommand, Hashtable, IPubNode, TableWorker> CreateTableWorkerWithPubNode { get; set; }
        [Dependency]
        public Func<TableCommand> CreateTableCommand { get; set; }

        public override async Task<IWorkerProcess> CreateWorkerProcess(WorkerProcessModel model, CancellationToken cancelToken)
        {
            var tableModel = model as TableWorkerModel;
            var generateTablesModel = tableModel.GenerateTablesModel;
            // The user name and publication ID come from the request model, not from the login
            // session.
            var publication = await PublicationLogic().GetPublication(generateTablesModel.UserName, generateTablesModel.PublicationId);
            var tablesHash = new Hashtable();
            if (generateTablesModel.Prompt)
            {
                var tableNodes = publication.GetAllTableNodes();
                foreach (var node in generateTablesModel.NodesToGenerate)
                {
                    // A requested ID that matches no table node is skipped, and only the first
                    // match is used. A node ID listed twice makes Hashtable.Add throw
                    // ArgumentException, because the same node would be added as a key again.
                    var tables = tableNodes.Where(table => table.ID == node.tableNodeId);
                    if (tables.Count() > 0)
                    {
                        tablesHash.Add(tables.FirstOrDefault(), new[] { node.GenerateWord, node.GeneratePdf });
                    }
                }
            }
            else
            {
                // Nodes are visited by following NextNode from the root until it returns null, not
                // by walking ChildNodes.
                for (var node = publication.RootNode; node != null; node = node.NextNode)
                {
                    if (node is ITableNode)
                    {
                        // A format is requested only when its global flag is on and that output
                        // does not exist yet. For example, with GenerateWordTable true and a
                        // WordDocument already present, genWord is false.
                        var genWord = generateTablesModel.GenerateWordTable && ((ITableNode)node).TableContent.WordDocument == null;
                        var genPdf = generateTablesModel.GeneratePdfTable && ((ITableNode)node).TableContent.PdfDocument == null;
                        tablesHash.Add(node, new[] { genWord, genPdf });
                    }
                }
            }

            var tableCommand = CreateTableCommand();
            tableCommand.Publication = publication;

            // IndentTableEntries defaults to true when the setting is null or empty. Any other
            // value goes through Convert.ToBoolean, so text other than "true" or "false" throws
            // FormatException.
            var configValue = PluginConfig.GetConfigValue("IndentTableEntries");
            bool indentValue = true;
            if (!configValue.IsNullOrEmpty(true))
            {
                indentValue = Convert.ToBoolean(configValue);
            }
            tableCommand.IsIndentTableEntries = indentValue;

            // AddForRepeatingRow defaults to false and is parsed the same way.
            configValue = PluginConfig.GetConfigValue("GenerateToc.AddForRepeatingRow");
            bool repeatingRowValue = false;
            if (!configValue.IsNullOrEmpty(true))
            {
                repeatingRowValue = Convert.ToBoolean(configValue);
            }
            tableCommand.AddForRepeatingRow = repeatingRowValue;

            return CreateTableWorkerWithPubNode(tableCommand, tablesHash, publication.RootNode);
        }

        private IList<IPubNode> GetPubNodes(long[] nodeIds, SortedList pubNodes)
        {
            var nodes = new List<IPubNode>();
            foreach (IPubNode node in pubNodes)
            {
                if (nodeIds.Contains(node.ID))
                {
                    nodes.Add(node);
                }
                if (node.ChildNodes != null)
                {
                    nodes.AddRange(GetPubNodes(nodeIds, node.ChildNodes));
                }
            }
            return nodes;
        }
    }
}
