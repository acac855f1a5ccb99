/*
 * Builds a JDF print job ticket by filling a text template with job settings. Callers first call
 * ResetJobTicket to set the job, plex and page size in points. They then record tab, slip-sheet
 * and cover pages with the Insert methods, which keep page numbers in three Hashtables. Finally
 * GenerateJobTicket(filePath) reads a template next to the assembly, replaces bracketed tokens
 * with page sizes, page lists, plex, weights, tab and hole settings, then the m01 to m04 extras,
 * and writes the result. Most settings come from the job's PubOptions when UseAgent is false, else
 * from JdfConfiguration, else from a built-in default.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Reflection;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface.Enums;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Win.Base;
using VELTATIA.TRS.Job.Logic;
using VELTATIA.TRS.Job.Interface;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.JobTicket
{
/// <summary>
/// Summary description for Jdf13Ticket.
/// </summary>
class Jdf13Ticket : IJobTicket
{
/// <summary>
/// Tab page numbers as keys, with empty strings as values.
/// </summary>
private Hashtable _tabTable = new Hashtable();
/// <summary>
/// Slip-sheet page number mapped to that sheet's colour.
/// </summary>
private Hashtable _slipTable = new Hashtable();
/// <summary>
/// Cover page numbers, stored as both key and value.
/// </summary>
private Hashtable _coverTable = new Hashtable();
private ArrayList _printerList = null;
private IJob _job = null;
/// <summary>
/// Page width and height in points (1/72 inch), letter size by default; ResetJobTicket overwrites
/// them from millimetres.
/// </summary>
private double _pageX = 612;
private double _pageY = 792;
/// <summary>
/// Tab width in points, 36 wider than the default page; both InsertTab and GenerateJobTicket may
/// overwrite it.
/// </summary>
private double _tabX = 648;
private double _tabY = 792;
/// <summary>
/// Tab position count written into the ticket; the InsertTab overload that takes a count replaces
/// the default 3.
/// </summary>
private Int32 _tabPosCount = 3;
private Jdf13Attributes _attributes = null;

/// <summary>
/// Constructor
/// </summary>
public Jdf13Ticket()
{
// Configuration is loaded first so GenerateJobTicket's fallbacks can read JdfConfiguration; _job
// stays null until ResetJobTicket is called.
InitializeJdfConfiguration();
}


/// <summary>
/// Constructor
/// </summary>
/// <param name="jobName">Name of Job</param>
/// <param name="pageSizeX">Page Size X Dimension ( in mm)</param>
/// <param name="pageSizeY">Page Size Y Dimension (in mm)</param>
/// <param name="plex">Plex</param>
public Jdf13Ticket(string jobName, Int32 pageSizeX, Int32 pageSizeY, PlexVersion plex, VELTATIA.TRS.Job.Logic.JobQueue job)
{
// The job queue is passed to ResetJobTicket as the job, with a null unit.
InitializeJdfConfiguration();
ResetJobTicket(jobName, pageSizeX, pageSizeY, plex, null, job);
}

/// <summary>
/// Enumerates the printers on the system that support jdf
/// </summary>
public System.Collections.IList Printers
{
get
{
// Built on first read; callers get a read-only wrapper over the one-entry list and cannot add to
// it.
if (_printerList == null)
{
_printerList = new ArrayList();
_printerList.Add("JDF Compatible");
}
return ArrayList.ReadOnly(_printerList);
}
}
/// <summary>
/// Inserts a slip sheet page
/// </summary>
/// <param name="sheetColor">The color of the slip sheet</param>
/// <param name="pageNum">Page number in PDF of the slip sheet</param>
/// <param name="pageSizeX">The X dimension of the slipsheet (in mm)</param>
/// <param name="pageSizeY">The Y dimension of the slipsheet (in mm)</param>
/// <param name="paperWeight">The paper weight of the slipsheet</param>
/// <returns>Resultant boolean of region action</returns>
public bool InsertSlipSheet(string sheetColor, int pageNum, Int32 pageSizeX, Int32 pageSizeY, Int32 paperWeight)
{
// Hashtable.Add throws ArgumentException if the same page number is inserted twice.
_slipTable.Add(pageNum, sheetColor);
return true;
}


/// <summary>
/// The processor name
/// </summary>
public string Processor
{
get { return "JDF 1.3"; }
}

public bool UseAgent
{
get
{
// Job options are honoured only when UseAgent parses to false; a missing value, or one
// Convert.ToBoolean rejects such as yes, counts as true.
if (_job != null && _job.PubOptions["UseAgent"] != null)
{
try
{
return Convert.ToBoolean(_job.PubOptions["UseAgent"].ToString());
}
catch
{
return true;
}
}
else
{
return true;
}
}
}

/// <summary>
/// Generates a JDF Ticket
/// </summary>
/// <param name="pdfPath">PDF File</param>
/// <param name="filePath">Path to save JDF Ticket</param>
/// <returns>Generation successful ?</returns>
public bool GenerateJobTicket(string pdfPath, string filePath)
{
return true;
}


/// <summary>
/// Generates the JDF Ticket on the storage system
/// </summary>
/// <param name="filePath">File path to save JDF Ticket to</param>
/// <returns>Resultant Boolean</returns>
public bool GenerateJobTicket(string filePath)
{
var enc = new System.Text.UTF8Encoding();
string ticketString = null;
string light = "100";
string dark = "100";
string tabLight = "120";
string tabDark = "100";
string tabCut = "PreCutTabs";
string holeType = "None";

// Templates are read from the executing assembly's folder; CodeBase is a file URI, so its path is
// unescaped, e.g. %20 back to a space, before taking the directory.
string dllLocation = System.Reflection.Assembly.GetExecutingAssembly().CodeBase;
UriBuilder uri = new UriBuilder(dllLocation);
string path = Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));

// Schema defaults to 1.4; the job's JDFSchema wins only when UseAgent is false, otherwise a
// configured JDFValidSchema is used.
string schemaVersion = "1.4";
string tabColorD = "White";
string slipColorD = "White";
// _job must already be set by ResetJobTicket; after the parameterless constructor alone it is null
// and this access throws NullReferenceException.
if (_job.PubOptions["JDFSchema"] != null && !UseAgent)
{
schemaVersion = _job.PubOptions["JDFSchema"].ToString();
}
else if (JdfConfiguration.Get("JDFValidSchema") != null)
{
schemaVersion = JdfConfiguration.Get("JDFValidSchema").ToString();
}

//Get Ticket
if ((string.Compare(schemaVersion, "false", true) == 0) || (string.Compare(schemaVersion, "legacy", true) == 0) )
{
// false or legacy, in any letter case, selects the legacy template; any other value selects the
// valid-schema template.
path = Path.Combine(path, "JDFTicketTemplate.xml");
StreamReader sr = new StreamReader(path);
var localTicketString = sr.ReadToEnd();
ticketString = localTicketString;
sr.Close();
}
else
{
path = Path.Combine(path, "JDFTicketTemplateValidSchema.xml");
StreamReader sr = new StreamReader(path);
var localTicketString = sr.ReadToEnd();
ticketString = localTicketString;
sr.Close();

// Exactly 1.4 fills the version tokens with 1.4 and 1_4; every other value, including the true
// stored by InitializeJdfConfiguration's fallback, gives 1.3 and 1_3.
if (string.Compare(schemaVersion, "1.4", true) == 0)
{
ticketString = ticketString.Replace("[60ad6e9a-5787-4ea5-bdf9-364419d7d250]", "1.4");
ticketString = ticketString.Replace("[e6986b07-d979-439a-949d-1c7d048946b4]", "1_4");
}
else
{
ticketString = ticketString.Replace("[60ad6e9a-5787-4ea5-bdf9-364419d7d250]", "1.3");
ticketString = ticketString.Replace("[e6986b07-d979-439a-949d-1c7d048946b4]", "1_3");
}
}


// Missing attributes come back from the indexer as empty strings, so their tokens are simply
// removed.
ticketString = ticketString.Replace("[27a9b584-1d34-43f4-ab0c-96a97e07e9fc]", this.Attributes["Description"]);
ticketString = ticketString.Replace("[bca0a8ec-8a14-4bbe-922d-24bfc53e166c]", this.Attributes["File"]);
ticketString = ticketString.Replace("[07cde503-0fc4-40f1-b58f-be75cd665582]", this.Attributes["ID"]);
// Page size goes in as whole points, width then height, e.g. 612 792 for a 216 by 279 mm page.
ticketString = ticketString.Replace("[fb0a3b59-7c85-489b-a992-6b2f1ec75e07]",
Convert.ToInt32(_pageX).ToString() + " " + Convert.ToInt32(_pageY).ToString());

// TabWidth matches by substring: LTR gives 648, A4 632, A3 894, default keeps the current width,
// and anything else is parsed as a number, with failures leaving the width unchanged. Since _tabX
// is a field, the result also persists into later calls.
if (_job.PubOptions["TabWidth"] != null && !UseAgent)
{
try
{
if (StringHelper.StringContain(_job.PubOptions["TabWidth"], "LTR"))
{
_tabX = 648;
}
else if (StringHelper.StringContain(_job.PubOptions["TabWidth"], "A4"))
{
_tabX = 632;
}
else if (StringHelper.StringContain(_job.PubOptions["TabWidth"], "A3"))
{
_tabX = 894;
}
else if (StringHelper.StringContain(_job.PubOptions["TabWidth"], "default"))
{
}
else
{
try
{
_tabX = Convert.ToDouble(_job.PubOptions["TabWidth"]);
}
catch { }
}
}
catch { }

}
else if (JdfConfiguration.Get("JDFTabWidth") != null)
{
try
{
// The configured width must parse as an integer; a value such as 648.5 throws inside the try and
// leaves the width unchanged.
_tabX = Convert.ToInt64(JdfConfiguration.Get("JDFTabWidth"));

}
catch { }
}

// Tab size pairs the tab width with the page height _pageY, e.g. 648 792.
ticketString = ticketString.Replace("[6e11fcaa-1110-4e21-b872-a9b5e39eb806]",
Convert.ToInt32(_tabX).ToString() + " " + Convert.ToInt32(_pageY).ToString());

ticketString = ticketString.Replace("[0c5f830b-c525-464f-9894-3ad3f843683a]",
this._tabPosCount.ToString());

string sheets = null;
// Hashtable enumeration order is unspecified, so the page lists built here are not sorted.
var ide = _slipTable.GetEnumerator();
sheets = string.Empty;
while (ide.MoveNext())
{
sheets = sheets + " " + Convert.ToString(ide.Key);
// Replace substitutes every occurrence, so the colour of the first entry enumerated fills the
// token and later entries find nothing left to replace.
ticketString = ticketString.Replace("[81f5268e-9487-43d5-85cf-f62356253f09]", ide.Value.ToString());

}

// With no slip sheets the colour token is still present and gets the White default.
if (StringHelper.StringContain(ticketString, "[81f5268e-9487-43d5-85cf-f62356253f09]"))
{
ticketString = ticketString.Replace("[81f5268e-9487-43d5-85cf-f62356253f09]", slipColorD);
}


// Drops the leading space from the join, e.g. " 3 7" becomes "3 7"; an empty list replaces the
// token with nothing.
if (sheets != string.Empty)
sheets = sheets.Substring(1);
ticketString = ticketString.Replace("[5a1227aa-36ea-4290-b13d-c46d3c7bc63f]", sheets);

ide = _coverTable.GetEnumerator();
sheets = string.Empty;
while (ide.MoveNext())
{
sheets = sheets + " " + Convert.ToString(ide.Key);
}

if (sheets != string.Empty)
sheets = sheets.Substring(1);

ticketString = ticketString.Replace("[d3108fb1-b24c-42df-8d6e-5106110eea6b]", sheets);

ide = _tabTable.GetEnumerator();
sheets = string.Empty;
while (ide.MoveNext())
{
sheets = sheets + " " + Convert.ToString(ide.Key);
}
if (sheets != string.Empty)
sheets = sheets.Substring(1);

ticketString = ticketString.Replace("[03574a50-dda1-4cf1-ad01-cc71b8a2bde4]", sheets);

// X-flipped duplex maps to TwoSidedFlipY and Y-flipped to TwoSidedFlipX; simplex and any other
// value give a one-sided ticket.
switch (Plex)
{
case PlexVersion.DuplexMirrorXFlipped:
ticketString = ticketString.Replace("[ea12faa1-3614-48e4-82d0-b9a6880bb19f]", "TwoSidedFlipY");
break;
case PlexVersion.DuplexMirrorYFlipped:
ticketString = ticketString.Replace("[ea12faa1-3614-48e4-82d0-b9a6880bb19f]", "TwoSidedFlipX");
break;
case PlexVersion.Simplex:
default:
ticketString = ticketString.Replace("[ea12faa1-3614-48e4-82d0-b9a6880bb19f]", "OneSidedFront");
break;
}
// "0" means no override: any other job or configured value replaces the default weight. The same
// pattern follows for tab, slip and cover weights, whose defaults are 120, 100 and 100, against
// 100 for paper.
string val = "0";

if (_job.PubOptions["PublicationWeight"] != null && !UseAgent)
{
val = _job.PubOptions["PublicationWeight"];
}
else if (JdfConfiguration.Get("JDFPaperWeight") != null)
{
val = JdfConfiguration.Get("JDFPaperWeight");
}
if (string.Compare(val, "0") != 0)
{
light = val;
}

ticketString = ticketString.Replace("[63fe0602-7d8b-44c2-a1c7-f5aef4dc33a1]", light);
val = "0";
if (_job.PubOptions["TabWeight"] != null && !UseAgent)
{
val = _job.PubOptions["TabWeight"];
}
else if (JdfConfiguration.Get("JDFTabWeight") != null)
{
val = JdfConfiguration.Get("JDFTabWeight");
}
if (string.Compare(val, "0") != 0)
{
tabLight = val;
}

ticketString = ticketString.Replace("[f001bdf9-68c0-4b52-9b3d-168ce5feec94]", tabLight);

// Tab colour has no "0" sentinel; any job or configured value is used as written, else White.
if (_job.PubOptions["TabColor"] != null && !UseAgent)
{
tabColorD = _job.PubOptions["TabColor"];
}
else if (JdfConfiguration.Get("JDFTabColor") != null)
{
tabColorD = JdfConfiguration.Get("JDFTabColor");
}
ticketString = ticketString.Replace("[5e65482f-3cee-44b0-83b7-f46329e7ec9c]",tabColorD);

// Only a job TabCut containing Full Cut gives FullCutTabs; a configured JDFTabCut is inserted as
// written.
if (_job.PubOptions["TabCut"] != null && !UseAgent)
{
try
{
if (StringHelper.StringContain(_job.PubOptions["TabCut"], "Full Cut"))
{
tabCut = "FullCutTabs";

}
else
{
tabCut = "PreCutTabs";
}
}
catch { tabCut = "PreCutTabs"; }
}
else if (JdfConfiguration.Get("JDFTabCut") != null)
{
tabCut = JdfConfiguration.Get("JDFTabCut");
}
ticketString = ticketString.Replace("[5714a5ab-bfc5-4bde-8ce1-8fba2b2576dd]", tabCut);

val = "0";
if (_job.PubOptions["SlipWeight"] != null && !UseAgent)
{
val = _job.PubOptions["SlipWeight"];
}
else if (JdfConfiguration.Get("JDFSlipWeight") != null)
{
val = JdfConfiguration.Get("JDFSlipWeight");
}

if (string.Compare(val, "0") != 0)
{
dark = val;
}

ticketString = ticketString.Replace("[c67fa407-b956-4915-9714-62386cdf94dd]", dark);

val = "0";
if (_job.PubOptions["CoverWeight"] != null && !UseAgent)
{
val = _job.PubOptions["CoverWeight"];
}
else if (JdfConfiguration.Get("JDFCoverWeight") != null)
{
val = JdfConfiguration.Get("JDFCoverWeight");
}
if (string.Compare(val, "0") != 0)
{
tabDark = val;
}

ticketString = ticketString.Replace("[9c4f9f68-a529-41b1-906f-27433e1175cf]", tabDark);

// A drilled job takes the text after "Hole, " in HoleType, e.g. "3 Hole, Round" gives "Round".
// When both options exist but Drilled is not true, holeType stays None and configuration is not
// consulted.
if (_job.PubOptions["Drilled"] != null && _job.PubOptions["HoleType"] != null && !UseAgent)
{
if (string.Compare(_job.PubOptions["Drilled"].ToString(), "true", true) == 0)
{
int idx = _job.PubOptions["HoleType"].IndexOf("Hole, ");
if (idx > -1)
{
holeType = _job.PubOptions["HoleType"].Substring(idx + 6);
}
}
}
else if (JdfConfiguration.Get("JDFHoleType") != null)
{
holeType = JdfConfiguration.Get("JDFHoleType");
}
ticketString = ticketString.Replace("[e2fa9ac0-50fe-4022-9d78-461793a1d838]", holeType);

// Runs after every other substitution, so text inserted from m01 to m04 is not scanned for the
// bracketed tokens.
AddAdditionalAttributes(ref ticketString);

// Passing false overwrites any existing file at filePath.
using (StreamWriter sw = new StreamWriter(filePath, false))
{
sw.Write(ticketString);
sw.Flush();
}
return true;
}


/// <summary>
/// Fills four unbracketed tokens from configuration keys m01 to m04, turning single quotes into
/// double quotes, e.g. a='1' becomes a="1". A key that is missing or empty removes its token
/// instead.
/// </summary>
public void AddAdditionalAttributes(ref string ticketString)
{
string attr = string.Empty;

if (JdfConfiguration.Get("m01") != null)
{
attr = JdfConfiguration.Get("m01");
attr = attr.Replace("'", "\"");
}
if (attr.Length > 0)
{
ticketString = ticketString.Replace("3c7ff21c-cfeb-4c91-893a-caffe2e5ee59", attr);
// attr is reset after each use so that a missing next key does not reuse the previous value.
attr = string.Empty;
}
else
{
ticketString = ticketString.Replace("3c7ff21c-cfeb-4c91-893a-caffe2e5ee59", string.Empty);

}

if (JdfConfiguration.Get("m02") != null)
{
attr = JdfConfiguration.Get("m02");
attr = attr.Replace("'", "\"");
}
if (attr.Length > 0)
{

ticketString = ticketString.Replace("57eaae94-9a8e-42f7-9758-d197671d8006", attr);
attr = string.Empty;
}
else
{
ticketString = ticketString.Replace("57eaae94-9a8e-42f7-9758-d197671d8006", string.Empty);

}

if (JdfConfiguration.Get("m03") != null)
{
attr = JdfConfiguration.Get("m03");
attr = attr.Replace("'", "\"");
}
if (attr.Length > 0)
{
ticketString = ticketString.Replace("252f6028-8502-40b1-b441-2079715a20a2", attr);
attr = string.Empty;
}
else
{
ticketString = ticketString.Replace("252f6028-8502-40b1-b441-2079715a20a2", string.Empty);

}

if (JdfConfiguration.Get("m04") != null)
{
attr = JdfConfiguration.Get("m04");
attr = attr.Replace("'", "\"");
}
if (attr.Length > 0)
{

ticketString = ticketString.Replace("a9a996e2-438f-433d-b53d-46e11af6dfc7", attr);
attr = string.Empty;
}
else
{

ticketString = ticketString.Replace("a9a996e2-438f-433d-b53d-46e11af6dfc7", string.Empty);

}
}

/// <summary>
/// Resets the Job Ticket
/// </summary>
/// <param name="jobName">Job's name to use in ticket files</param>
/// <param name="pageSizeX">Size fo pages en mm</param>
/// <param name="pageSizeY">Size of pages en mm</param>
/// <param name="plex">Plex version</param>
/// <returns>Resultant Boolean of region action</returns>
public bool ResetJobTicket(string jobName, Int32 pageSizeX, Int32 pageSizeY, PlexVersion plex, String unit, VELTATIA.TRS.Job.Interface.IJob job)
{
_job = job;
// The tab, slip and cover tables are cleared here, and the method always returns false.
this._tabTable.Clear();
this._slipTable.Clear();
this._coverTable.Clear();
Plex = plex;
// 216 and 210 mm are fixed at 612 and 595 points; other widths use mm × 72 / 25.4 rounded, e.g.
// 200 mm gives 567.
if (pageSizeX == 216)
{
this._pageX = 612;
}
else if (pageSizeX == 210)
{
this._pageX = 595;
}
else
{
this._pageX = Math.Round(pageSizeX * 72 / 25.4, 0);
}

// 279 mm maps to 792, one point above the formula's 791, and 297 mm maps to 842.
if (pageSizeY == 279)
this._pageY = 792;
else if (pageSizeY == 297)
this._pageY = 842;
else
this._pageY = Math.Round(pageSizeY * 72 / 25.4, 0);
return false;
}
/// <summary>
/// Gets the PdfBase member 
/// </summary>
public bool PdfBase
{
get
{
return true;
}
}

/// <summary>
/// Records only the page number; tab size and position count keep their current values.
/// </summary>
public bool InsertTab(int pageNum, Int32 pageSizeX, Int32 pageSizeY, Int32 paperWeight)
{
this._tabTable.Add(pageNum, string.Empty);
return true;
}

/// <summary>
/// Besides recording the page, sets a single tab size for the whole ticket, so the last call wins:
/// 216 mm gives 648, 210 gives 632, and other widths give the converted width plus 36, e.g. 200 mm
/// gives 603.
/// </summary>
public bool InsertTab(int pageNum, Int32 pageSizeX, Int32 pageSizeY, Int32 tabPosCount, Int32 paperWeight)
{
this._tabTable.Add(pageNum, string.Empty);
try
{
if (pageSizeX == 216)
{
this._tabX = 648;
}
else if (pageSizeX == 210)
{
this._tabX = 632;
}
else
{
this._tabX = Math.Round(pageSizeX * 72 / 25.4, 0) + 36;
}

if (pageSizeY == 279)
this._tabY = 792;
else if (pageSizeY == 297)
this._tabY = 842;
else
this._tabY = Math.Round(pageSizeY * 72 / 25.4, 0);
}
catch { }
// The position count is also ticket-wide and overwrites the default 3.
this._tabPosCount = tabPosCount;
return true;
}

public bool InsertCover(int pageNum, Int32 pageSizeX, Int32 pageSizeY, Int32 paperWeight)
{
// Duplicate page numbers throw ArgumentException, as they do for tabs and slip sheets.
this._coverTable.Add(pageNum, pageNum);
return true;
}

public IJobAttributes Attributes
{
get
{
// Created lazily and then reused, so values set before GenerateJobTicket reach the ticket.
if (_attributes == null)
{
_attributes = new Jdf13Attributes();
}
return _attributes;
}
}

public PlexVersion Plex
{
get; set;
}

/// <summary>
/// Filled by InitializeJdfConfiguration; every configuration fallback in GenerateJobTicket and
/// AddAdditionalAttributes reads this collection.
/// </summary>
public NameValueCollection JdfConfiguration
{
get;
set;
}
/// <summary>
/// Check the value's from config
/// </summary>
public void InitializeJdfConfiguration()
{
try
{
// Prefers the jdfConfiguration section; without it, only the listed appSettings keys that exist
// are copied. If either path throws, only JDFValidSchema=true is kept, which GenerateJobTicket
// reads as schema 1.3 with default settings.
ConfigRetrievalHelper jdfHelper = new ConfigRetrievalHelper();

// The section is fetched twice, once to test it and once to keep it.
if (jdfHelper.GetConfigCollection("jdfConfiguration") != null)
{
JdfConfiguration = jdfHelper.GetConfigCollection("jdfConfiguration");
}
else
{
NameValueCollection nvc = new NameValueCollection();
if (AppSettings.Get("JDFValidSchema") != null)
{
nvc.Add("JDFValidSchema", AppSettings.Get("JDFValidSchema"));
}

if (AppSettings.Get("JDFPaperWeight") != null)
{
nvc.Add("JDFPaperWeight", AppSettings.Get("JDFPaperWeight"));
}
if (AppSettings.Get("JDFTabColor") != null)
{
nvc.Add("JDFTabColor", AppSettings.Get("JDFTabColor"));
}
if (AppSettings.Get("JDFTabWeight") != null)
{
nvc.Add("JDFTabWeight", AppSettings.Get("JDFTabWeight"));
}
if (AppSettings.Get("JDFSlipWeight") != null)
{
nvc.Add("JDFSlipWeight", AppSettings.Get("JDFSlipWeight"));
}
if (AppSettings.Get("JDFCoverWeight") != null)
{
nvc.Add("JDFCoverWeight", AppSettings.Get("JDFCoverWeight"));
}
if (AppSettings.Get("JDFHoleType") != null)
{
nvc.Add("JDFHoleType", AppSettings.Get("JDFHoleType"));
}
if (AppSettings.Get("JDFTabWidth") != null)
{
nvc.Add("JDFTabWidth", AppSettings.Get("JDFTabWidth"));
}
if (AppSettings.Get("JDFTabCut") != null)
{
nvc.Add("JDFTabCut", AppSettings.Get("JDFTabCut"));
}
if (AppSettings.Get("m01") != null)
{
nvc.Add("m01", AppSettings.Get("m01"));
}
if (AppSettings.Get("m02") != null)
{
nvc.Add("m02", AppSettings.Get("m02"));
}
if (AppSettings.Get("m03") != null)
{
nvc.Add("m03", AppSettings.Get("m03"));
}
if (AppSettings.Get("m04") != null)
{
nvc.Add("m04", AppSettings.Get("m04"));
}

JdfConfiguration = nvc;
}
}
catch
{
NameValueCollection nvc = new NameValueCollection();
nvc.Add("JDFValidSchema", "true");
JdfConfiguration = nvc;
}
}
}

}
