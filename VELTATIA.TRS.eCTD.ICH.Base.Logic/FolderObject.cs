using System;

namespace VELTATIA.TRS.eCTD.ICH.Base.Logic
{
	/// <summary>
	/// Folder Object
	/// </summary>
	public class FolderObject : Common.ICH.Base.Logic.FolderObject
	{
        /// <summary>
        /// Initializes a new instance of the <see cref="FolderObject"/> class.
        /// </summary>
        public FolderObject()
        {

        }
    }
}
