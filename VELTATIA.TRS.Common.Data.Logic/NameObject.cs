/*
 * Adds a name and a description to IdObject; ToString returns the name.
 */
using System;
using System.ComponentModel;

using VELTATIA.TRS.Common.Data.Interface;

namespace VELTATIA.TRS.Common.Data.Logic
{
	[Serializable()]
	public class NameObject : IdObject, INamedObject
	{
		#region -- Private Member Variables --

		private string name;
		private string description;

		#endregion


		#region -- Constructors --

		public NameObject() : base()
		{}

		#endregion


		#region -- Public Accessors --

		/// <summary>
		/// ReadOnly and Browsable only change how designers and property grids show these
		/// properties; code can still set them.
		/// </summary>
		[ReadOnly(true)]
		public virtual string Name 
		{
			get{return name;}
			set{name = value;}
		}

		[Browsable(false)]
        public virtual string Description 
        {
            get{return description;}
            set{description = value;}
        }
        #endregion


        #region -- Public Methods (Overridden) --

		/// <summary>
		/// Returns null while Name is unset, so string concatenation or display shows an empty
		/// value.
		/// </summary>
		public override string ToString()
		{
			return Name;
		}

        #endregion
	}
}
