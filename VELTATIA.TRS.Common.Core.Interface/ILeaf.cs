using System.Runtime.InteropServices;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Interface;

namespace VELTATIA.TRS.Common.Core.Interface
{
	/// <summary>
	/// Summary description for ILeaf.
	/// </summary>
	[ComVisible(false)]
	public interface ILeaf : INode
	{
        /// <summary>
        /// Gets the submission node to which this item belongs.
        /// </summary>
        /// <value>The submission.</value>
        ISubmission Submission
		{ get; }

        /// <summary>
        /// leaf href property.
        /// </summary>
        string HRef { get; set;}

        /// <summary>
        /// get the relative path to the baseLeaf.
        /// </summary>
        /// <param name="baseLeaf"></param>
        /// <returns></returns>
        string GetRelativePath(ILeaf baseLeaf);

        /// <summary>
        /// get the relative path to the baseLeaf.
        /// </summary>
        /// <param name="baseLeaf"></param>
        /// <param name="applicationPrefix">the prefix for the application, e.g. a web application.</param>
        /// <returns></returns>
        string GetRelativePath(ILeaf baseLeaf, string applicationPrefix);

        /// <summary>
        /// Shallow clone leafnode
        /// </summary>
        /// <returns></returns>
        ILeaf ShallowClone();
    }
}
