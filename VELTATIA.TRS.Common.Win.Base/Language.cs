using System.Drawing;

namespace VELTATIA.TRS.Common.Win.Base
{
  /// <summary>
  /// Language info.
  /// </summary>
  public class Language
  { 
    #region Private variables
		/// <summary>
		/// Display name, also returned by ToString so list controls show it.
		/// </summary>
		private string name;
		private string code;
    /// <summary>
    /// The image is held by reference, not copied, and is not disposed by this class.
    /// </summary>
    private System.Drawing.Image image;
    #endregion
    #region Properties
		/// <summary>
		/// Language name.
		/// </summary>
		public string Name
		{
			get{ return name; }
		}
		/// <summary>
		/// Language code.
		/// </summary>
		public string Code
		{
			get{ return code; }
		}  
    /// <summary>
    /// Image that represents language.
    /// </summary>
    public System.Drawing.Image Image
    {
      get{ return image; }
    }
		#endregion
    #region Constructor
    /// <summary>
		/// Sets language info.
		/// </summary>
		/// <param name="name">Language name.</param>
		/// <param name="code">Language code.</param>
		/// <param name="image">Image that represents language.</param>
		public Language(string name, string code, System.Drawing.Image image)
		{
			this.name = name;
			this.code = code;
      this.image = image;
		}
    #endregion
    #region Client Methods
    /// <summary>
		/// Returns language name.
		/// </summary>
		/// <returns>Language name.</returns>
		public override string ToString()
		{
			return name;
		}
    #endregion
  }
}
