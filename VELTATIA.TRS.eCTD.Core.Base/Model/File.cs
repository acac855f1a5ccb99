/*
 * Wraps an EntityContainer file row as an IFile, with every property reading and writing the row's
 * column directly, so changes land in the row itself.
 */
using VELTATIA.TRS.eCTD.Core.Interface.Model;
using System;

namespace VELTATIA.TRS.eCTD.Core.Base.Model
{
    public class File : IFile
    {
        /// <summary>
        /// Internal, so other classes in this assembly can reach the row this wrapper edits.
        /// </summary>
        internal readonly EntityContainer.FileRow Row;

        public File(EntityContainer.FileRow file)
        {
            this.Row = file;
        }

        /// <summary>
        /// Read-only, so the row's key cannot be changed through IFile.
        /// </summary>
        public long Id
        {
            get { return this.Row.Id; }
        }

        public string Checksum
        {
            get
            {
                return this.Row.Checksum;
            }
            set
            {
                this.Row.Checksum = value;
            }
        }
        public DateTime LastWriteTime
        {
            get
            {
                return this.Row.LastWriteTime;
            }
            set
            {
                this.Row.LastWriteTime = value;
            }
        }
    }
}
