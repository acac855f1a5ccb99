/*
 * Builds one clause of a search query from logic, attribute, operator and term, keeping each part
 * and the assembled Query string in the struct's fields.
 */
using System;
using VELTATIA.TRS.Common.Utility.Helper;

namespace VELTATIA.TRS.API.Core.Business
{
    public struct SearchPropertyControlContent
    {
        public string Logic;
        public string Attribute;
        public string Oper;
        public string SearchTerm;
        public string Query;

        public void CreateSearchPropertyContent(string logic, object attribute, string oper, string searchTerm)
        {
            Logic = logic;
            // A DmsCustomColumn contributes its ColumnID; any other attribute uses ToString.
            Attribute = attribute is DmsCustomColumn ? ((DmsCustomColumn)attribute).ColumnID : attribute.ToString();
            Oper = oper;
            SearchTerm = NormalizeSearchTerm(oper, searchTerm);
            if (!StringHelper.IsNullOrEmpty(SearchTerm, false))
            {
                // Example: logic AND, attribute Title, operator like and term O'Neil become " AND
                // Title like '%O''Neil%'", with single quotes doubled inside the quoted term.
                Query = " " + Logic + " " + Attribute + " " + Oper + " '" + SearchTerm.Replace("'", "''") + "'";
            }
            else
            {
                Query = string.Empty;
            }
        }

        private string NormalizeSearchTerm(string oper, string searchTerm)
        {
            string myOrarator = oper;
            try
            {
                // An empty term stays empty instead of becoming %%.
                if (searchTerm == string.Empty)
                {
                    return string.Empty;
                }
                else
                {
                    // Only the exact spellings like and LIKE get the percent wrapping; Like and
                    // other operators pass the term through unchanged.
                    return myOrarator == "like" || myOrarator == "LIKE" ? "%" + searchTerm + "%" : searchTerm;
                }
            }
            catch
            {
                return searchTerm;
            }
        }
    }
}
