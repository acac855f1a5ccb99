using System;
using VELTATIA.TRS.Common.Office.Interface;
using VELTATIA.TRS.Common.Office.Interface.Word;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.OfficeUtilities
{
/// <summary>
/// Opens a Word file through the Office automation layer to read its page dimensions and paper
/// size.
/// </summary>
public class GetWordDocumentPageSize
{
public string GetWordPageSize(IApp app, string filePath, out float width, out float height)
{
string size = string.Empty;
width = 0;
height = 0;

// An empty or null path returns an empty size with width and height both 0.
if (filePath == string.Empty || filePath == null)
return size;
// Word2007 and Word2003 open the file, with the document disposed after its page setup is read;
// every other version throws here.
if (OfficeAppLoader.OfficeVersion == OfficeType.Word2007 || OfficeAppLoader.OfficeVersion == OfficeType.Word2003)
using (var doc = app.Open(filePath, true))
{
var ps = doc.PageSetup;
width = ps.PageWidth;
height = ps.PageHeight;
size = ps.PaperSize;
}
else
throw new Exception("Office Version is missing or invalid");

return size;
}
}
}
