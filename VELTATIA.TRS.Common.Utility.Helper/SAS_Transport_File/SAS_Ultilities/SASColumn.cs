/*
 * Builds a read-only DataColumn from a parsed variable descriptor. It takes the descriptor's name
 * as column name and its label as caption. The cell type is SASCharacter or SASNumeric, depending
 * on whether the descriptor is character. A display format object is attached only when the
 * descriptor names a format.
 */
using System;
using System.Data;

namespace VELTATIA.TRS.Common.Utility.Helper.SAS_Transport_File.SAS_Ultilities
{
    public class SASColumn : DataColumn
    {
        public enum SASType
        {
            Missing = -1,
            Character = 0,
            Numeric = 1,
        }

        const string _num = "Numeric";
        const string _char = "Character";

        private SASNamestr _ns;
        private SASFormat _safmt;

        /// <summary>
        /// Missing, or any value other than Numeric and Character, maps to null.
        /// </summary>
        public static string TypeName(SASType type) { return type == SASType.Numeric ? _num : type == SASType.Character ? _char : null; }
        public SASFormat Format { get { return _safmt; } set { _safmt = value; } }

        public SASColumn(SASNamestr ns)
        {
            _ns = ns;
            if (!String.IsNullOrEmpty(ns.Format))
                Format = new SASFormat(ns);

            this.ColumnName = ns.Name;
            this.DataType = ns.IsCharacter() ? typeof(SASCharacter) : typeof(SASNumeric);
            this.ReadOnly = true;
            this.Caption = ns.Label;
        }
    }//SASColumn
}
