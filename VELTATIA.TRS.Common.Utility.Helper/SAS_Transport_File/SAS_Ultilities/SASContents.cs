/*
 * Builds two parallel tables describing a dataset's variables, one row per variable. The raw table
 * keeps format and informat names, with their widths and decimals, in separate columns. The
 * display table joins each name, width and decimals into one text through SASFormat.Munge, and its
 * column captions come from localized resources. Both tables are created in the constructor, so
 * AddVariable can be called right after construction. Rows are appended in call order.
 */
using System;
using System.Text;
using System.Data;
using System.Resources;
namespace VELTATIA.TRS.Common.Utility.Helper.SAS_Transport_File.SAS_Ultilities
{
    public class SASContents
    {
        DataTable _Contents;
        ResourceManager _resMgr;
        DataTable _displayTable;

        public SASContents()
        {
            // setupContents reads its captions from this manager, so the manager must be assigned
            // before setupContents runs.
            _resMgr = new ResourceManager("SAS.UV.Utility.Properties.Resources", GetType().Assembly);
            setupContents();
        }

        public DataTable RawTable { get { return _Contents; } }
        public DataTable DisplayTable { get { return _displayTable; } }

        public void AddVariable(SASNamestr namestr)
        {
            // Passes the descriptor's fields one by one, casting widths and decimals to short to
            // match the raw table's short columns.
            AddVariable(namestr.Varnum, namestr.Name, namestr.SASType, namestr.Length, namestr.Format
                        , (short)namestr.FormatWidth, (short)namestr.FormatDecimals, namestr.Informat
                        , (short)namestr.InformatLength, (short)namestr.InformatDecimals, namestr.Label);
        }

        public void AddVariable(long ord, string name, SASColumn.SASType type, long len, string fmt, short fw, short fd, string inf, short infw, short infd, string label)
        {
            DataRow vrowraw = _Contents.NewRow();
            DataRow vrowdsp = _displayTable.NewRow();

            // Each chained assignment stores one value in both rows, so the shared columns stay
            // identical between the tables.
            object raw = vrowdsp["#"] = vrowraw["#"] = ord;
            vrowdsp["Variable"] = vrowraw["Variable"] = raw = name;
            vrowdsp["Type"] = vrowraw["Type"] = raw = SASColumn.TypeName(type);
            vrowdsp["Length"] = vrowraw["Length"] = raw = len;

            vrowraw["Format"] = fmt;
            vrowraw["FmtLen"] = fw;
            vrowraw["FmtDec"] = fd;
            // The display Format holds name, width and decimals as one string. The raw row keeps
            // the three parts separately.
            vrowdsp["Format"] = SASFormat.Munge(type, fmt, (int)fw, (int)fd);

            vrowraw["Informat"] = inf;
            vrowraw["InfLen"] = infw;
            vrowraw["InfDec"] = infd;
            vrowdsp["Informat"] = SASFormat.Munge(type, inf, (int)infw, (int)infd);

            vrowdsp["Label"] = vrowraw["Label"] = raw = label;

            // Rows are added only after both are filled, so the two tables always grow together.
            // Row i in each table describes the same variable.
            _Contents.Rows.Add(vrowraw);
            _displayTable.Rows.Add(vrowdsp);
        }

        private void setupContents()
        {
            _Contents = new DataTable();
            _Contents.Columns.Add("#", typeof(long));
            _Contents.Columns.Add("Variable", typeof(string));
            _Contents.Columns.Add("Type", typeof(String));
            _Contents.Columns.Add("Length", typeof(long));
            _Contents.Columns.Add("Format", typeof(string));
            _Contents.Columns.Add("FmtLen", typeof(short));
            _Contents.Columns.Add("FmtDec", typeof(short));
            _Contents.Columns.Add("Informat", typeof(string));
            _Contents.Columns.Add("InfLen", typeof(short));
            _Contents.Columns.Add("InfDec", typeof(short));
            _Contents.Columns.Add("Label", typeof(string));

            // The display table has no width or decimal columns. That information appears only
            // inside the combined Format and Informat strings.
            _displayTable = new DataTable();
            _displayTable.Columns.Add("#", typeof(long)); _displayTable.Columns["#"].Caption = _resMgr.GetString("CONTNUMSIGN");
            _displayTable.Columns.Add("Variable", typeof(string)); _displayTable.Columns["Variable"].Caption = _resMgr.GetString("CONTVARIABLE");
            _displayTable.Columns.Add("Type", typeof(String)); _displayTable.Columns["Type"].Caption = _resMgr.GetString("CONTTYPE");
            _displayTable.Columns.Add("Length", typeof(long)); _displayTable.Columns["Length"].Caption = _resMgr.GetString("CONTLENGTH");
            _displayTable.Columns.Add("Format", typeof(string)); _displayTable.Columns["Format"].Caption = _resMgr.GetString("CONTFORMAT");
            _displayTable.Columns.Add("Informat", typeof(string)); _displayTable.Columns["Informat"].Caption = _resMgr.GetString("CONTINFORMAT");
            _displayTable.Columns.Add("Label", typeof(string)); _displayTable.Columns["Label"].Caption = _resMgr.GetString("CONTLABEL");
        }
    }//SASContents
}
