/*
 * Defines a strongly typed DataSet of three tables, each a TypedTableBase subclass paired with a
 * typed row class. The container constructor creates the tables, adds them to the set and then
 * links Leaf to Submission and to File through two named relations. Each table gets an
 * auto-increment long Id primary key from the shared IdentityColumn helper. Rows are created
 * through the tables' Add methods, and the row classes read values back through column references
 * cached from their table.
 */
using System;
using System.Data;

namespace VELTATIA.TRS.eCTD.Core.Base.Model
{
    /// <summary>
    /// The in-memory store of the compile service: the files met while compiling (with their
    /// checksum and last write time), the submissions loaded and their leaves. A leaf belongs to
    /// one submission and may point at one file; removing a submission or a file removes its
    /// leaves.
    /// </summary>
    public class EntityContainer : DataSet
    {
        public EntityContainer()
        {
            DataSetName = nameof(EntityContainer);
            File = new FileDataTable();
            Submission = new SubmissionDataTable();
            Leaf = new LeafDataTable();
            Tables.Add(File);
            Tables.Add(Submission);
            Tables.Add(Leaf);
            // Tables must be in the set before the relations, since a DataRelation needs both
            // columns in the same DataSet. Each relation also creates a unique constraint on the
            // parent Id and a foreign key on the child column. A leaf whose SubmissionId or FileId
            // matches no row is therefore rejected, while a null FileId is allowed.
            Relations.Add(new DataRelation("Submission_Leaf", Submission.IdColumn, Leaf.SubmissionIdColumn));
            // The name File_Leaf is what LeafRow.FileRow looks up with GetParentRow, so both must
            // change together.
            Relations.Add(new DataRelation("File_Leaf", File.IdColumn, Leaf.FileIdColumn));
        }

        public FileDataTable File { get; }

        public SubmissionDataTable Submission { get; }

        public LeafDataTable Leaf { get; }

        /// <summary>
        /// Adds a long Id that numbers new rows 1, 2, 3 and so on in each table independently, so a
        /// File and a Submission can both have Id 1. As the primary key, it is what Rows.Find in
        /// FindById searches and what the relations use as parent key.
        /// </summary>
        private static DataColumn IdentityColumn(DataTable table)
        {
            var column = table.Columns.Add("Id", typeof(long));
            column.AutoIncrement = true;
            column.AutoIncrementSeed = 1;
            column.AllowDBNull = false;
            table.PrimaryKey = new[] { column };
            return column;
        }

        public class FileDataTable : TypedTableBase<FileRow>
        {
            public FileDataTable() : base()
            {
                TableName = "File";
                IdColumn = IdentityColumn(this);
                FullHRefColumn = Columns.Add("FullHRef", typeof(string));
                ChecksumColumn = Columns.Add("Checksum", typeof(string));
                // LastWriteTime allows nulls at the column level, but AddFileRow always sets it,
                // and the FileRow getter casts it straight to DateTime.
                LastWriteTimeColumn = Columns.Add("LastWriteTime", typeof(DateTime));
            }

            public DataColumn IdColumn { get; }
            public DataColumn FullHRefColumn { get; }
            public DataColumn ChecksumColumn { get; }
            public DataColumn LastWriteTimeColumn { get; }

            public FileRow AddFileRow(string fullHRef, string checksum, DateTime lastWriteTime)
            {
                // NewRow already assigns the next Id, but the row joins the table only when
                // Rows.Add runs. A null checksum or path is stored as DBNull by the setters.
                var row = (FileRow)NewRow();
                row.FullHRef = fullHRef;
                row.Checksum = checksum;
                row.LastWriteTime = lastWriteTime;
                Rows.Add(row);
                return row;
            }

            public void RemoveFileRow(FileRow row)
            {
                if (row != null) Rows.Remove(row);
            }

            /// <summary>
            /// These two overrides make NewRow build a FileRow instead of a plain DataRow; without
            /// them the cast in AddFileRow fails.
            /// </summary>
            protected override Type GetRowType() => typeof(FileRow);

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new FileRow(builder);
        }

        public class SubmissionDataTable : TypedTableBase<SubmissionRow>
        {
            public SubmissionDataTable() : base()
            {
                TableName = "Submission";
                IdColumn = IdentityColumn(this);
                LastWriteTimeColumn = Columns.Add("LastWriteTime", typeof(DateTime));
            }

            public DataColumn IdColumn { get; }
            public DataColumn LastWriteTimeColumn { get; }

            public SubmissionRow AddSubmissionRow(DateTime lastWriteTime)
            {
                var row = (SubmissionRow)NewRow();
                row.LastWriteTime = lastWriteTime;
                Rows.Add(row);
                return row;
            }

            /// <summary>
            /// Rows.Find searches the primary key and returns null when no submission has that id,
            /// so callers get null rather than an exception.
            /// </summary>
            public SubmissionRow FindById(long id) => (SubmissionRow)Rows.Find(id);

            public void RemoveSubmissionRow(SubmissionRow row) => Rows.Remove(row);

            protected override Type GetRowType() => typeof(SubmissionRow);

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new SubmissionRow(builder);
        }

        public class LeafDataTable : TypedTableBase<LeafRow>
        {
            public LeafDataTable() : base()
            {
                TableName = "Leaf";
                IdColumn = IdentityColumn(this);
                SubmissionIdColumn = Columns.Add("SubmissionId", typeof(long));
                LeafIdColumn = Columns.Add("LeafId", typeof(string));
                ChecksumColumn = Columns.Add("Checksum", typeof(string));
                HRefColumn = Columns.Add("HRef", typeof(string));
                FileIdColumn = Columns.Add("FileId", typeof(long));
                ModifiedFileColumn = Columns.Add("ModifiedFile", typeof(string));
                OperationColumn = Columns.Add("Operation", typeof(string));
            }

            public DataColumn IdColumn { get; }
            public DataColumn SubmissionIdColumn { get; }
            public DataColumn LeafIdColumn { get; }
            public DataColumn ChecksumColumn { get; }
            public DataColumn HRefColumn { get; }
            public DataColumn FileIdColumn { get; }
            public DataColumn ModifiedFileColumn { get; }
            public DataColumn OperationColumn { get; }

            /// <summary>
            /// submission must not be null, since its Id is read at once, and it must already be in
            /// the Submission table or the foreign key rejects the row. For example, with file and
            /// checksum both null, the row stores DBNull in FileId and Checksum, and later reads
            /// give IsFileIdNull true, FileRow null and Checksum null.
            /// </summary>
            public LeafRow AddLeafRow(SubmissionRow submission, string leafId, string checksum, string hRef, FileRow file, string modifiedFile, string operation)
            {
                var row = (LeafRow)NewRow();
                row[SubmissionIdColumn] = submission.Id;
                row[LeafIdColumn] = leafId;
                row[ChecksumColumn] = (object)checksum ?? DBNull.Value;
                row[HRefColumn] = (object)hRef ?? DBNull.Value;
                row[FileIdColumn] = file == null ? DBNull.Value : file.Id;
                row[ModifiedFileColumn] = (object)modifiedFile ?? DBNull.Value;
                row[OperationColumn] = (object)operation ?? DBNull.Value;
                Rows.Add(row);
                return row;
            }

            protected override Type GetRowType() => typeof(LeafRow);

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new LeafRow(builder);
        }

        public class FileRow : DataRow
        {
            private readonly FileDataTable _table;

            internal FileRow(DataRowBuilder builder) : base(builder)
            {
                _table = (FileDataTable)Table;
            }

            public long Id => (long)this[_table.IdColumn];

            public string FullHRef
            {
                get { return this[_table.FullHRefColumn] as string; }
                set { this[_table.FullHRefColumn] = (object)value ?? DBNull.Value; }
            }

            /// <summary>
            /// Null until a checksum is computed for the file.
            /// </summary>
            public string Checksum
            {
                get { return this[_table.ChecksumColumn] as string; }
                set { this[_table.ChecksumColumn] = (object)value ?? DBNull.Value; }
            }

            public DateTime LastWriteTime
            {
                // Casts directly, so a row with no LastWriteTime throws InvalidCastException here;
                // rows made by AddFileRow always have it.
                get { return (DateTime)this[_table.LastWriteTimeColumn]; }
                set { this[_table.LastWriteTimeColumn] = value; }
            }
        }

        public class SubmissionRow : DataRow
        {
            private readonly SubmissionDataTable _table;

            internal SubmissionRow(DataRowBuilder builder) : base(builder)
            {
                _table = (SubmissionDataTable)Table;
            }

            public long Id => (long)this[_table.IdColumn];

            public DateTime LastWriteTime
            {
                get { return (DateTime)this[_table.LastWriteTimeColumn]; }
                set { this[_table.LastWriteTimeColumn] = value; }
            }
        }

        public class LeafRow : DataRow
        {
            private readonly LeafDataTable _table;

            internal LeafRow(DataRowBuilder builder) : base(builder)
            {
                _table = (LeafDataTable)Table;
            }

            public long SubmissionId => (long)this[_table.SubmissionIdColumn];

            public string Checksum => this[_table.ChecksumColumn] as string;

            public bool IsFileIdNull() => IsNull(_table.FileIdColumn);

            /// <summary>
            /// Throws InvalidCastException when FileId is DBNull, so check IsFileIdNull first, as
            /// FileRow does.
            /// </summary>
            public long FileId => (long)this[_table.FileIdColumn];

            /// <summary>
            /// Resolves the parent through the File_Leaf relation defined in the container
            /// constructor, returning null for a leaf that has no file.
            /// </summary>
            public FileRow FileRow => IsFileIdNull() ? null : (FileRow)GetParentRow("File_Leaf");
        }
    }
}
