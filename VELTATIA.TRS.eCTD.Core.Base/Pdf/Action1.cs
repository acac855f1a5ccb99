using PDF = VELTATIA.TRS.Common.PDF.Interface;

namespace VELTATIA.TRS.eCTD.Core.Base.Pdf
{
  /// <summary>
  /// This represents an action performed on a PDF action object.
  /// </summary>
  /// <param name="obj">PDF action</param>        
  public delegate void Action1(PDF::IAction obj);
}
