/*
 * Turns a table content source into a named model with its bookmark levels, go-to level,
 * referenced node and match rules, converting each rule to a TableRuleObjectModel.
 */
using System.Collections.Generic;
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class TableContentObjectModel : NamedObjectModel
    {
        public string BookmarkLevels { get; set; }
        public long ReferenceObjectKey { get; set; }
        /// <summary>
        /// GoToLevel starts at 1 and Rules at an empty list, so even a parameterless instance has a
        /// non-null rule list; the source constructor overwrites GoToLevel.
        /// </summary>
        public int GoToLevel { get; set; } = 1;
        public PublicationNodeModel ReferenceObject { get; set; }
        public IList<TableRuleObjectModel> Rules { get; set; } = new List<TableRuleObjectModel>();
        public TableContentObjectModel() : base() { }
        public TableContentObjectModel(ITableContent tableContent) : base(tableContent) 
        {
                BookmarkLevels = tableContent.BookmarkLevels;
                GoToLevel = tableContent.GoToLevel;
                ReferenceObjectKey = tableContent.ReferenceObjectKey;
                if (tableContent.ReferenceObject != null)
                {
                   // The as cast gives null when the reference object is not an IPubNode, and that
                   // null is what the node model receives.
                   ReferenceObject = new PublicationNodeModel(tableContent.ReferenceObject as IPubNode, null, Pub.Framework.Interface.Enums.ViewMode.None);
                }

                if (tableContent.MatchRules != null) { 
                    foreach (ITableMatchRule rule in tableContent.MatchRules)
                    {
                        Rules.Add(new TableRuleObjectModel(rule));
                    }
                }
        }
    }
}
