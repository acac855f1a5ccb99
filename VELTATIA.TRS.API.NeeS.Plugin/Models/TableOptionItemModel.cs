/*
 * Flattens one table definition into a set of settings. These are enabled state, format string,
 * the master page, publication and template IDs, the template name, the type and content type, a
 * set of layout flags, the match rules both as a string and as a list, and a content type string.
 * IsChange has no source and stays false unless set.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using System.Collections.Generic;

namespace VELTATIA.TRS.API.NeeS.Plugin.Models {
    public class TableOptionItemModel {
        public bool IsEnabled { get; set; }
        public string FormatString { get; set; }
        public long MasterPageID { get; set; }
        public long PublicationID { get; set; }
        public long TableTemplateID { get; set; }
        public TableType TableType { get; set; }
        public bool UseNodeNumber { get; set; }
        public bool AddParentNode { get; set; }
        public bool IncludeTableNodes { get; set; }
        public bool DoNotLinkExtraColumns { get; set; }
        public bool IgnoreEmptyOutlineNodes { get; set; }
        public bool UseShortNodeTitle { get; set; }
        public TableContentType TableContentType { get; set; }
        public string MatchRulesString { get; set; }
        public List<TableRuleObjectModel> MatchRules { get; set; }
        public string GetTableContentTypeString { get; set; }
        public bool IsChange { get; set; }
        public string TableTemplateName { get; set; }

        public TableOptionItemModel() { }

        /// <summary>
        /// Nulls become defaults here: a missing FormatString becomes empty, a missing MasterPage
        /// or TableTemplate gives ID 0, and a missing template gives an empty name. Publication is
        /// read without a check, so it must be non-null. MatchRules is not built from the table; it
        /// is the list passed in, which is null by default.
        /// </summary>
        public TableOptionItemModel(ITable table, List<TableRuleObjectModel> matchRules = null) {
            IsEnabled = table.IsEnabled;
            FormatString = table.FormatString == null ? "" : table.FormatString;
            MasterPageID = table.MasterPage == null ? 0 : table.MasterPage.ID;
            PublicationID = table.Publication.ID;
            TableTemplateID = table.TableTemplate == null ? 0 : table.TableTemplate.ID;
            TableTemplateName = table.TableTemplate == null ? "" : table.TableTemplate.Name;
            TableType = table.TableType;
            UseNodeNumber = table.UseNodeNumber;
            AddParentNode = table.AddParentNode;
            IncludeTableNodes = table.IncludeTableNodes;
            DoNotLinkExtraColumns = table.DoNotLinkExtraColumns;
            IgnoreEmptyOutlineNodes = table.IgnoreEmptyOutlineNodes;
            UseShortNodeTitle = table.UseShortNodeTitle;
            TableContentType = table.TableContentType;
            MatchRulesString = table.MatchRulesString;
            MatchRules = matchRules;
            GetTableContentTypeString = table.GetTableContentTypeString;
        }
    }
}
