/*
 * A FileSystemCollection whose enumeration yields the folder children of a directory, through an
 * injected enumerator factory.
 */
using System;
using System.Collections;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using VELTATIA.TRS.WCF.DMS.Domain;
using Unity;
using Unity;

namespace VELTATIA.TRS.eCTD.Core.Base.Dms
{
	public class DirectoryCollection : FileSystemCollection
	{
		[Dependency]
		public Func<IDirectory, string, DirectoryEnumerator> CreateDirectoryEnumerator { get; set; }

		public DirectoryCollection(IDirectory directory, string name) : base(directory, name)
		{
		}

		public override IEnumerator GetEnumerator()
		{
			// A null name is passed to the enumerator as the empty string.
			return CreateDirectoryEnumerator(_directory, _name == null ? string.Empty : _name);
		}

		public class DirectoryEnumerator : FileSystemEnumerator
		{
			public DirectoryEnumerator(IDirectory directory, string name) : base(directory, name){}

			/// <summary>
			/// The cast yields null for any entry that is not a DmsFolder.
			/// </summary>
			protected override DmsObject GetObject()
			{
				return (_enumerator.Current as DmsFolder);
			}
		}
	}

}
