/*
 * Holds the metadata of one dataset in a SAS transport file, which the parser sets through the
 * internal properties: variable descriptors, observation count and data location. It reads rows
 * into a DataTable only when asked. The Data getter reopens the file and refills the table
 * whenever the cursor or page size differs from the last fill. Fetch fills straight from whichever
 * stream Data last opened. Contents builds its variable listing from the descriptors on first use.
 */
using System;
using System.Collections.Generic;
using System.Data;
using VELTATIA.TRS.Common.Utility.Helper.SAS_Transport_File.SAS_Ultilities;
using System.IO;

namespace VELTATIA.TRS.Common.Utility.Helper.SAS_Transport_File
{
public class TransportDataset : SASDataset
{
    #region Private
    private string _dataSetLabel = "";
    private int    _pageSize     = 100;
    private bool   _paged        = true;
    /// <summary>
    /// Together with _lastPageSize, records the window of the last fill so Data can tell when the
    /// cursor or page size has moved.
    /// </summary>
    private long   _lastPos      = -1L;
    private int    _lastPageSize = -1;

    private	int _numvars; //metadata
    private	String _dataSetName; //metadata
    private	List<SASNamestr> _namestrs; //metadata
    
    // my classes
    private SASContents    _contents; //Triggered on user action
    private DataTable 	   _Data;  //Triggered on user action
    private long           _datalocation; //metadata
    /// <summary>
    /// Opened by the Data getter and left open until the next refill replaces it; Fetch reads from
    /// this same stream.
    /// </summary>
    private FileStream     _lfs; //Triggered on user action
    private long           _databufsize;  //metadata   
    private	long _numobs;
	private string     _SASVer;
	private string     _SASOS;    
	private TransportFile _tf;
    private long _curPos;
	private DateTime _fileModified;
	private DateTime _fileCreated;
    #endregion

	#region Internal
	internal int  VarCount       { get { return   _numvars;  } set { _numvars = value;}}
	internal long DataLocation   { get { return   _datalocation;} set {_datalocation = value; }}
	internal long DataBuffSize   { get { return   _databufsize;} set {_databufsize = value; }}
	internal long ObsCount       { get { return   _numobs;} set { _numobs = value;}}
	#endregion
	
	#region SASDataset overrides
	public override int PageSize
        { get { return _pageSize; } set { _pageSize = value; } }
	public TransportFile TransportFile {get {return _tf;}}
	internal List<SASNamestr> Namestrs {get {return _namestrs;} set {_namestrs = value;}}
    public override bool IsPaged
        { get { return _paged; } set { _paged = value; } }
    public override long CursorPosition
        { get { return _curPos; } set { _curPos = value; } }	
	public override string Name { get { return _dataSetName;} set {_dataSetName = value;}}
    public override DataTable Contents
    {
        get
        {
            // Built lazily from _namestrs, so the descriptors must be set before Contents is first
            // read.
            if (_contents == null)
                ProcessContents();
            return (_contents == null ? null : _contents.DisplayTable);
        }
    }
    private void ProcessContents()
    {
        _contents = new SASContents();
        foreach (SASNamestr nm in _namestrs)
            _contents.AddVariable(nm);
    }
    public override void SetPaging()
    {
        // Paging starts only when the row count exceeds both the cutoff and the page size and
        // paging is enabled. For example, 5000 rows with cutoff 1000 and page size 100 gives a
        // paged view starting at row 0.
        if ((this.RowCount > AppState.Current.PageCutoff) &&
            (this.RowCount > AppState.Current.PageSize) &&
             AppState.Current.UsePaging)
        {
            this.IsPaged     = true;
            this.CursorPosition = 0L;
            this.PageSize    = AppState.Current.PageSize;
        }
        else
        {
            this.IsPaged  = false;
            // A page size of -1 marks the unpaged state.
            this.PageSize = -1;
        }		
	} //SetPaging

	/// <summary>
	/// Dropping the table forces the next Data read to refill even if the cursor and page size are
	/// unchanged.
	/// </summary>
	public override void Reload() { _Data = null; }
    public override DataTable Data
    {
        get
        {
            // A refill happens on first use, after Reload, or when the requested window changed
            // since the last read.
            if ((_Data == null) || (_lastPos != CursorPosition)
                || (_lastPageSize != PageSize))
            {
                _lastPos      = CursorPosition;
                _lastPageSize = PageSize;
                if (_lfs != null)
                    _lfs.Close();
                _lfs          = File.OpenRead(_tf.Filename);
                if (this.IsPaged)
                    FillSASDatasetData(CursorPosition, PageSize);
                else
                    FillSASDatasetData(0L, (int)this.RowCount);
            }
            return _Data;
        }
    }
	
    public TransportDataset(TransportFile tf)
    { _tf = tf; }
	public override long RowCount {get {return ObsCount;}}
	public override long ColumnCount {get {return VarCount;}}
    public override string Label
    {
        // Falls back to the dataset name when no label is set or the label is empty.
        get { return (((_dataSetLabel == null) || (_dataSetLabel.Length < 1)) ? Name : _dataSetLabel); }
        set { _dataSetLabel = value; }
    }
	public string SASVersion {get {return _SASVer;} internal set {_SASVer = value;}}
	public string SASOS {get {return _SASOS;} internal set {_SASOS = value;}}
	public DateTime FileModified {get{return _fileModified;} internal set {_fileModified = value;}}
	public DateTime FileCreated {get {return _fileCreated;} internal set {_fileCreated = value;} }
    public override DataTable Fetch(long start, int count)
    {
        FillSASDatasetData(start, count);
        return _Data;
    }
  
    private void FillSASDatasetData(long start, int count)
    {
        MakeDataTable();
        TransportParser p = new TransportParser();		
        p.ParseObsRecords(this, _lfs, start, count);
        // A fill covering at least ObsCount rows turns paging off, e.g. Fetch(0, 500) on a 300-row
        // dataset. PageSize is left as it was.
        if (count >= this.ObsCount)
            this.IsPaged = false;// we just did entire file, no paging!
    }
    private void MakeDataTable()
    {
        // A new table is made on each fill, so earlier page rows are discarded; its columns follow
        // _namestrs order.
        _Data = new DataTable(_dataSetName);
        for (int i = 0; i < _namestrs.Count; i++)
            _Data.Columns.Add(new SASColumn(_namestrs[i]));
    }

    /// <summary>
    /// No view tables are kept: both always return null, and setting CurrentViewTable is ignored.
    /// </summary>
    public override DataTable CurrentViewTable { get { return null; } set { } }
    public override DataTable DefaultViewTable { get { return null; } }
    #endregion SASDataset overrides

} //class TransportDataset



} //namespace VELTATIA.TRS.Common.Utility.Helper.SAS_Transport_File
