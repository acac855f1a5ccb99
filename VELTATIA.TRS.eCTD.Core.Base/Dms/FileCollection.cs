/*
 * Narrows a directory's child listing to files only, optionally filtered by name. GetEnumerator
 * always goes through the injected FileEnumerator factory. That enumerator's GetObject turns
 * folders into null, so the base MoveNext skips them. Single then takes the first match.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using System;
using System.Collections;
using Unity;

// ReSharper disable once CheckNamespace
namespace VELTATIA.TRS.eCTD.Core.Base.Dms
{
    public class FileCollection : FileSystemCollection
    {
      #region DI Implement
        [Dependency]
        public Func<IDirectory, string, FileEnumerator> CreateFileEnumerator { get; set; }
        #endregion

        #region CTOR
        public FileCollection(IDirectory directory, string name) : base(directory, name) { }
        #endregion

        #region Override ICollection
        public override IEnumerator GetEnumerator()
        {
            // A null name is passed on as an empty string, which the base MoveNext treats as no
            // name filter.
            return CreateFileEnumerator.Invoke(_directory, _name ?? string.Empty);
        }
        #endregion

        #region Internal Methods
        /// <summary>
        /// Returns the first file the enumeration yields and ignores any further matches. When
        /// nothing is yielded it throws NotSupportedException.
        /// </summary>
        internal File Single()
        {
            foreach (File file in this)
                return file;

            throw new NotSupportedException();
        }
        #endregion

        #region Inline Classes
        public class FileEnumerator : FileSystemEnumerator
        {
            #region CTOR

            public FileEnumerator(IDirectory directory, string name) : base(directory, name)
            {
            }

            #endregion

            #region Override FileSystemEnumerator

            protected override DmsObject GetObject()
            {
                return _enumerator.Current as DmsFile;
            }

            #endregion
        }
        #endregion
    }
}
