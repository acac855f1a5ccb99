using VELTATIA.TRS.Common.Utility.Helper.SAS_Transport_File.SAS_Ultilities;
using System;
using System.Collections.Generic;
using System.IO;

namespace VELTATIA.TRS.Common.Utility.Helper.SAS_Transport_File
{
    public class TransportFile
    {
        #region Private Properties
        /// <summary>
        /// The version stays UNKNOWN until the metadata parse sets it.
        /// </summary>
        public enum XPTVER {V5, V8, UNKNOWN};
        private List<SASDataset> _SDSlist;
        private String _xptFileName;
        private DateTime _fileModified;
        private DateTime _fileCreated;
        private String _SASVer;        
        private String _SASOS;
        private XPTVER _Version = XPTVER.UNKNOWN;
        #endregion


        #region Public methods and Properties
        public TransportFile(String filename) { _xptFileName = filename; }
        public String Filename { get { return _xptFileName; } internal set { _xptFileName = value; } }
        public DateTime FileModified { get { return _fileModified; } internal set { _fileModified = value; } }
        public DateTime FileCreated { get { return _fileCreated; } internal set { _fileCreated = value; } }
		public String SASVersion {get {return _SASVer;} internal set {_SASVer = value;}}
		public String SASOS {get{return _SASOS;} internal set {_SASOS = value;}}
		public XPTVER Version {get {return _Version;} internal set {_Version = value;}}
		/// <summary>
		/// The file is read on first access only; a list that exists but is partial or empty is
		/// returned as it is and is not reloaded.
		/// </summary>
		public List<SASDataset> Datasets {get { if (_SDSlist ==null) LoadContents(); return _SDSlist;}}
		
        /// <summary>  This call initializes the TransportFile SASDataset array
        /// and fills it with generic information (metadata) about the datasets in this file.
		/// It then ties a TransportDataset to each entry - the lowest level object.
		/// It can be queried to recover the latest cached data.
		/// </summary>
		public void LoadContents()
		{
		    FileStream fs=null;
            // The list is created before the file is opened; if opening or parsing fails it is
            // emptied, so callers see no datasets rather than a partial list.
            _SDSlist = new List<SASDataset>();
            try
            {
                fs = File.OpenRead(Filename);
                TransportParser p = new TransportParser();
                // This will determine which file version we have - V5 or V8.
                p.ParseMetaData(this, fs);
                bool endoffile;
                // The dataset is added even on the call that reports end of file, so the last
                // dataset is kept.
                do
                {
                    TransportDataset td = new TransportDataset(this);
                    endoffile = p.FillSASDatasetContents(td, fs);
                    _SDSlist.Add(td);
                } while (!endoffile);

            }
            catch (Exception ex) 
            { 
            	String message = ex.Message;
            	_SDSlist.Clear();
            }
            finally
            {
                // The stream is closed on every path; each dataset opens the file again by name
                // when its data is read.
                if (fs!=null)fs.Close();
            }
		}
		#endregion

    }
} //namespace VELTATIA.TRS.Common.Utility.Helper.SAS_Transport_File
