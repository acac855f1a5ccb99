using VELTATIA.TRS.Common.Data.Interface;

namespace VELTATIA.TRS.eCTD.Core.Base.Pdf
{
  /// <summary>
  /// Supplies an argument as name-value pairs.
  /// </summary>
  /// <returns>Array of name-value pairs</returns>
  public delegate INameValueItem[] FuncArgument();
}
