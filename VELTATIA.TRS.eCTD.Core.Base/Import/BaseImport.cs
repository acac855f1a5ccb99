/*
 * Imports the leaves of a submission and then rebuilds the reference links between them.
 * ProcessLeaves walks the Leaves a derived class supplies and validates them as configured. It
 * creates each one in its folder, optionally copying it into a DMS folder named after the
 * application and submission, and records every new leaf under its DMS rendition name, splitting
 * repeated names into duplicate groups. SaveReference must run afterwards: it turns duplicates,
 * and leaves whose href points at another sequence or application, into references to an original
 * leaf; SetFinal marks the current sequence's leaves final. The other methods are XML helpers:
 * renaming elements by template mapping, stripping attributes, storing leaf files from base64
 * content or the DMS, building hrefs and modified-file links, and expanding node-extension
 * templates from ${...} placeholders.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Configuration;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

using log4net;
using Newtonsoft.Json.Linq;
using Unity;

using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.eCTD.Core.Base.Agents;
using VELTATIA.TRS.eCTD.Core.Base.Xml;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using VELTATIA.TRS.eCTD.Core.Interface.Import;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Security.Interface;

using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.Common.Security.Cryptography;
using VELTATIA.TRS.WCF.DMS.Utilities;
using System.Threading.Tasks;
using System.Linq;
using VELTATIA.TRS.Cache;

using System.Threading;

using ILeaf = VELTATIA.TRS.Common.Core.Interface.ILeaf;
using XmlDocument = System.Xml.XmlDocument;
using XmlElement = System.Xml.XmlElement;
using IFile = VELTATIA.TRS.eCTD.Core.Interface.Dms.IFile;
using IFolder = VELTATIA.TRS.eCTD.Core.Interface.IFolder;

namespace VELTATIA.TRS.eCTD.Core.Base.Import
{
  /// <summary>
  /// Derived classes supply Leaves and, where used, SaveMetadata and ProcessElneren, which throw here.
  /// </summary>
  public abstract class BaseImport : SubmissionBase, IBaseImport
  {
    #region variables and constructors


    /// <summary>
    /// Backing fields for the public RO22 and pre-import properties; within this class only the
    /// namespace manager is read, by GetMediaTypeCode, so it has to be set before that method runs.
    /// </summary>
    private XmlDocument _rO22Xml;
    private IFile _rO22IndexFile;
    private XmlNamespaceManager _rO22NameSpaceManager;
    private string _preImportTmpPath;
    private ArrayList _r022DocCodes;

    /// <summary>
    /// Maps a DMS rendition full name to the first new leaf created with it; the default ordinal
    /// comparer is case-sensitive, so paths differing only in case are separate entries.
    /// </summary>
    private Dictionary<string, ILeafObject> _leafPathHash = new Dictionary<string, ILeafObject>();
    /// <summary>
    /// For a rendition name seen more than once, holds the first leaf (still also in LeafPathHash)
    /// followed by every later leaf with that name; SaveCurrentRerence and SaveAcrossReferenceBySub
    /// consume these groups.
    /// </summary>
    private Dictionary<string, IList<ILeafObject>> _duplicateLeafPathHash = new Dictionary<string, IList<ILeafObject>>();

    //4279
    private IObjectGenerator _objectGenerator;


    private static readonly ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// With this constructor ImportApplication is never assigned, so it stays null.
    /// </summary>
    protected BaseImport() { }

    protected BaseImport(IImportApplication application, IXmlSubmission xmlSubmission)
      : base(application, xmlSubmission) 
    {
      // Kept in its import-specific type so IsNewApplication can read IsNewlyCreated.
      this.ImportApplication = application;
    }

    #endregion

    #region properties

    /// <summary>
    /// The leaf items CreateLeafs walks, each carrying its element, its target folder and a slot
    /// for the created leaf.
    /// </summary>
    public abstract IEnumerable<VELTATIA.TRS.eCTD.Core.Interface.Import.ILeaf> Leaves { get; }

    public virtual VELTATIA.TRS.eCTD.Core.Interface.Import.IConfigurationSettings ImportSettings
    {
      // This and ValidationSettings view the same Settings object through an 'as' cast, so each is
      // null when Settings does not implement that interface.
      get { return Settings as VELTATIA.TRS.eCTD.Core.Interface.Import.IConfigurationSettings; }
    }

    public virtual VELTATIA.TRS.Validation.Core.Interface.Agent.IConfigurationSettings ValidationSettings
    {
      get { return Settings as VELTATIA.TRS.Validation.Core.Interface.Agent.IConfigurationSettings; }
    }

    /// <summary>
    /// Define import leaf's reference (href) will use the first available canidate original leaf if multiple leaves have the same reference.
    /// IEnumerable<ILeaf> candidates = LeafPathHash[leaf.ModifiedLeaf.HRef.ToUpper()];
    /// if (candidates.Count() == 1 || (SetFirstLeafAsOriginal && candidates.Count() > 1))
    /// </summary>
    protected virtual bool SetFirstLeafAsOriginal
    {
      // Read from appSettings on each access; when true, a group with several candidate originals
      // uses the first one instead of being left unresolved.
      get { return StringHelper.Equals(ConfigurationManager.AppSettings["SetFirstLeafAsOriginalForReferenceStatus"], "true", true, false, true); }
    }
    
    /// <summary>
    /// Only assigned by the two-argument constructor, because the setter is private.
    /// </summary>
    protected virtual IImportApplication ImportApplication { get; private set; }

    protected virtual Dictionary<string, IList<ILeafObject>> DuplicateLeafPathHash
    {
      get { return _duplicateLeafPathHash; }
    }

    protected virtual Dictionary<string, ILeafObject> LeafPathHash
    {
      get { return _leafPathHash; }
    }

    [Dependency]
    public Func<IEctdApplication> CreateEctdApplication { get; set; }

    [Dependency]
    public Func<IMetaData> CreateMetaData { get; set; }

    [Dependency]
    public Func<ITemplateMapping> CreateTemplateMapping { get; set; }

    [Dependency]
    public Func<String, IDirectoryPath> CreateDmsDirectoryPath { get; set; }

    [Dependency]
    public Func<IDirectory> CreateDirectory { get; set; }

    public XmlDocument RO22Xml { get => _rO22Xml; set => _rO22Xml = value; }
    public IFile RO22IndexFile { get => _rO22IndexFile; set => _rO22IndexFile = value; }
    public XmlNamespaceManager RO22NameSpaceManager { get => _rO22NameSpaceManager; set => _rO22NameSpaceManager = value; }
    public string PreImportTmpPath { get => _preImportTmpPath; set => _preImportTmpPath = value; }
    public ArrayList R022DocCodes { get => _r022DocCodes; set => _r022DocCodes = value; }

    //4279
    [Dependency]
    public Func<IObjectGenerator> GetObjectGenerator { get; set; }

    /// <summary>
    /// Invokes the injected factory once and caches the result; stays null while no factory is
    /// injected, and a null result is retried on the next access.
    /// </summary>
    protected IObjectGenerator ObjectGenerator
    {
      get
      {
        if (_objectGenerator == null && GetObjectGenerator != null)
        {
          _objectGenerator = GetObjectGenerator.Invoke();
        }

        return _objectGenerator;
      }
    }
    [Dependency]
    public Lazy<MetaDataDependency> MetaDataService { get; set; }

    [Dependency]
    public Lazy<IServiceHelper> ServiceHelper { get; set; }

    /// <summary>
    /// The first call forces the Lazy MetaDataService and its GetCacheFactory to be created; later
    /// calls reuse both.
    /// </summary>
    public ICacheFactory CacheFactory()
    {
      // improve performance: only created at startup build
      return MetaDataService.Value.GetCacheFactory.Value;
    }

    /// <summary>
    /// No setter, so it is null unless a derived class overrides it.
    /// </summary>
    protected virtual ITemplateNodeId TemplateNodeId { get; }

    public bool IsNewApplication
    {
      get { return this.ImportApplication.IsNewlyCreated; }
    }

    #endregion

    #region methods

    /// <summary>
    /// Marks every leaf of the current sequence final, records the job's index XML as its
    /// destination and saves; does nothing when SetFinalStatus is off.
    /// </summary>
    public virtual void SetFinal()
    {
      // [2013/06/16 3.3.9.011.t4] optional
      if (!Settings.SetFinalStatus) return;

      Log.Debug("Begin finalizing leaves");

      // open the current or new session for the sequence
      long applicationId = Application.ID;
      // Only the current sequence is loaded, formatted to four digits, e.g. 12 becomes "0012";
      // OpenEctdApplicationWithSequences must have been assigned, and the session is disposed when
      // the block ends.
      using (var e = OpenEctdApplicationWithSequences(applicationId, Settings.User, new List<string>
      {Submission.SequenceNumber.ToString("0000")}))
      {
        // If no application or no submission with that number comes back, nothing is finalized,
        // but the end message is still logged.
        if (e != null)
        {
          // Submission acquired by sequence number match
          var sub = e.GetSubmission(Submission.SequenceNumber);
          if (sub != null)
          {
            sub.SetAllLeavesFinal();
            sub.Destination = Settings.Job.Options.IndexXml;
            sub.UpdateDb();
          }
        }
      }

      Log.Debug("End finalizing leaves");
    }

    /// <summary>
    /// Hook for derived imports; empty here.
    /// </summary>
    public virtual void ExtraProcess()
    {
    }

    public virtual void SaveMetadata()
    {
      throw new NotImplementedException("Do at derived class");
    }

    /// <summary>
    /// Runs only when the KeepReferenceStatus setting is "true". Cross-submission references go
    /// first because SaveAcrossReferenceBySub removes each duplicate group it settles, leaving
    /// SaveCurrentRerence only the groups it did not touch.
    /// </summary>
    public virtual void SaveReference()
    {

      // This optional status KeepReferenceStatus is for the CSR function in eAPPS_ICH since we always try to restore original refererence.
      if (!StringHelper.Equals(ConfigurationManager.AppSettings["KeepReferenceStatus"], "true", true, false, true))
      {
        return;
      }

      SaveAcrossReference();
      SaveCurrentRerence();
    }

    public virtual void ProcessLeaves()
    {
      // The cast throws if the context's logger does not implement the eCTD ILogger interface.
      var logger = (VELTATIA.TRS.eCTD.Core.Interface.ILogger)Settings.Context.LogManager.GetLogger(GetType());

      // The folder is null unless CopyFile is set; CreateLeafs passes it on to every leaf it
      // creates.
      IDirectory submissionFolder = CreateSubmissionFolder(_configurationSettings.CopyFile, _configurationSettings.DmsCopyPath);

      // CreateLeafs fills LeafPathHash and DuplicateLeafPathHash, so this must run before
      // SaveReference.
      CreateLeafs(logger, submissionFolder);
    }

    protected virtual void CreateLeafs(VELTATIA.TRS.eCTD.Core.Interface.ILogger logger, IDirectory submissionFolder)
    {
      //4279
      string regionalShortName = _configurationSettings.RegionalName?.ToUpper();
      string regionalVersion = _configurationSettings.RegionalDtdVersion;
      string specialICHNodeGroup = string.Empty;

      if (!string.IsNullOrEmpty(regionalShortName) && !string.IsNullOrEmpty(regionalVersion))
      {
        // A lookup failure is only logged at info level and leaves the group empty, which means
        // every leaf is validated below.
        try
        {
          //419
          specialICHNodeGroup = ObjectGenerator.GetSpecificConfiguration("SpecificICHNodeGroup", regionalShortName, regionalVersion, string.Empty);
        }
        catch (Exception e)
        {
          Log.Info("Failed to get SpecificICHNodeGroup configuration when importing: ", e);
        }
      }

      //4275:
      bool skipCreateLeaf;

      foreach (var leafObject in Leaves)
      {
        try
        {
          var folder = leafObject.Folder;
          // True, so Validate runs, unless a special group is configured and the folder's template
          // node id starts with "ich-m3-2-a-3"; with a group set, a folder with id
          // "ich-m3-2-a-3-x" skips validation while one with id "other-id" is still validated.
          skipCreateLeaf = String.IsNullOrEmpty(specialICHNodeGroup) || (String.IsNullOrEmpty(folder?.TemplateNodeId) || !folder.TemplateNodeId.StartsWith("ich-m3-2-a-3"));

          // A leaf with no folder is validated first and only then reported by the folder check
          // below.
          if (skipCreateLeaf && !leafObject.Validate(logger))
          {
            _configurationSettings.Logger.ImportError(Handle, "Error.Import.Leaf.Failed.2", leafObject.LeafElement.Id, " Leaf failed to validate");
            continue;
          }

          if (folder == null)
          {
            _configurationSettings.Logger.ImportError(Handle, "Error.Import.Leaf.Failed.1", leafObject.LeafElement.Id);
            continue;
          }

          Log.DebugFormat("Creating leaf '{0}'", leafObject.LeafElement.HRef);

          var leaf = leafObject.LeafElement;

          ILeafObject leafObj = null;

          // CanCreateLeaf is true in this class; when an override returns false, null is stored on
          // the item and handed to AddToLeafPathHash.
          if (CanCreateLeaf(leaf))
          {
            leafObj = CreateLeaf(folder, leaf, submissionFolder);
          }

          // Recorded on the item so later stages can find the leaf that was created from it.
          leafObject.ImportedLeaf = leafObj;

          // Only new leaves with a DMS rendition are recorded; any other leaf is ignored there.
          AddToLeafPathHash(leafObj);
        }
        catch (Exception e)
        {
          // A failure for one leaf is logged under the leaf's Id, or under its DocName when the Id
          // is empty, and the loop moves on to the next leaf.
          const string key = "Error.Import.Leaf.Failed.2";
          string errorMessage = _configurationSettings.Logger.HandleMessageException("CreateLeafs", e);
          var id = !string.IsNullOrEmpty(leafObject.LeafElement?.Id) ? leafObject.LeafElement.Id :
                   !string.IsNullOrEmpty(leafObject.LeafElement?.DocName) ? leafObject.LeafElement.DocName : string.Empty;
          _configurationSettings.Logger.ImportError(Handle, e, key, id, errorMessage);
        }
      }
    }

    /// <summary>
    /// Returns null when copyFile is false; otherwise appends the application name and then the
    /// submission name to dmsCopyPath and hands the result to GetSubmissionFolderFromPath.
    /// </summary>
    public virtual IDirectory CreateSubmissionFolder(bool copyFile, IDirectoryPath dmsCopyPath)
    {
      IDirectory submissionFolder = null;

      if (copyFile)
      {
        IDirectoryPath path = dmsCopyPath;

        path = path.Combine(Handle.Application.Name);
        path = path.Combine(Handle.Name);

        submissionFolder = GetSubmissionFolderFromPath(path);
      }
      return submissionFolder;
    }

    public virtual void ProcessElneren()
    {
      throw new NotImplementedException("Do at Elneren derived classes");
    }

    #endregion

    #region new
    // REGION NEW //

    /// <summary>
    /// Get the OpenEctdApplication function handle. because it depends on the resolving of IEctdApplication.
    /// A work around to resolve recursive reference.
    /// </summary>
    public Func<long, IUser, IEctdApplication> OpenEctdApplication { get; set; }


    /// <summary>
    /// the Function handle OpenSimpleEctdApplication 
    /// Open session with simple meta data (load leavs only).
    /// </summary>
    public Func<long, IUser, bool, IEctdApplication> OpenSimpleEctdApplication { get; set; }

    /// <summary>
    ///  default implement. override this if asia import. for asia, the index.v14.xml must be removed.
    ///  Sames Idx,US,CN,KR,FR...Modefied 17BR004/0000/m1/jp/index.v14.xml, 17BR004/0000/m1/jp/7-cover.htm
    /// </summary>
    public virtual Func<string, string> UpdateReferenceHref
    {
      // The default passes each reference through unchanged; an override that returns null or
      // empty makes SaveAcrossReference skip that leaf.
      get
      {
        return (href => { return href; });
      }
    }

    /// <summary>
    /// Set by the caller, not injected; SetFinal uses it to open a session limited to the listed
    /// sequence numbers.
    /// </summary>
    public Func<long, IUser, IList<string>, IEctdApplication> OpenEctdApplicationWithSequences { get; set; }


    /// <summary>
    /// Example: three new leaves A, B and C with the same rendition name leave A in LeafPathHash
    /// and [A, B, C] in DuplicateLeafPathHash. Each dictionary is held with Monitor while it is
    /// written.
    /// </summary>
    public virtual void AddToLeafPathHash(ILeafObject leaf)
    {
      //4333
      if (leaf.LeafType != LeafType.New || leaf.DmsRendition == null) return;

      var moduleFreeName = leaf.DmsRendition.FullName;
      if (string.IsNullOrEmpty(moduleFreeName)) return;

      if (LeafPathHash.ContainsKey(moduleFreeName))
      {
        Monitor.Enter(DuplicateLeafPathHash);
        try
        {
          if (DuplicateLeafPathHash.ContainsKey(moduleFreeName))
          {
            DuplicateLeafPathHash[moduleFreeName].Add(leaf);
          }
          else
          {
            DuplicateLeafPathHash.Add(moduleFreeName, new List<ILeafObject> { LeafPathHash[moduleFreeName], leaf });
          }
        }
        finally
        {
          Monitor.Exit(DuplicateLeafPathHash);
        }
      }
      else
      {
        Monitor.Enter(LeafPathHash);
        try
        {
          LeafPathHash.Add(moduleFreeName, leaf);
        }
        finally
        {
          Monitor.Exit(LeafPathHash);
        }
      }
    }

    /// <summary>
    /// The across submission reference just restore the reference to its original submission one
    /// </summary>
    protected virtual void SaveAcrossReference()
    {
      //Need to set all the operation
      foreach (ILeafObject leaf in LeafPathHash.Values)
      {
        // Only first-seen new leaves are walked; later duplicates are handled through their group
        // when the first one is.
        string reference = leaf.HRef;
        // TrimStart removes every leading '.' and '/' character rather than the literal "../";
        // e.g. "../../app/0002/m1/x.pdf" becomes "app/0002/m1/x.pdf" before lowercasing.
        reference = reference.TrimStart("../".ToCharArray()).ToLower();
        //4594: optinal feature. regional can support Asia Canada etc. 
        if (UpdateReferenceHref != null)
        {
          var newRef = UpdateReferenceHref.Invoke(reference);
          if (string.IsNullOrEmpty(newRef))
          {
            continue;
          }

          reference = newRef;
        }
        //4549
        Match m = Regex.Match(reference, @"(?<AppName>[\S]+)/(?<Sequence>[0-9]{4})/m[1-5]/");

        if (m != null && m.Success)
        {
          var appVal = m.Groups["AppName"];
          if (appVal == null || !appVal.Success)
          {
            continue;
          }

          var sequenVal = m.Groups["Sequence"];
          if (sequenVal == null || !sequenVal.Success)
          {
            continue;
          }

          // Only a different application name takes this branch; a match for this application
          // falls through to the same-application check below.
          if (appVal.Value != Application.Name)
          {
            ISubmission refs = null;

            // createdApp remembers the factory object, so it is disposed even when openApp is
            // replaced by an opened session or set to null.
            var openApp = CreateEctdApplication.Invoke();
            var createdApp = openApp;
            try
            {
              // An unknown application name leaves openApp null, so refs stays null and the leaf
              // only gets the missing-original warning.
              long? appSessionId = openApp.GetApplication(appVal.Value)?.ID;
              if (appSessionId.HasValue)
              {
                openApp = OpenEctdApplication(appSessionId.Value, Settings.User);
              }
              else
              {
                openApp = null;
              }
            }
            catch (Exception e)
            {
              // After a failure here, openApp still holds the factory object, and GetSubmission is
              // asked of it.
              if (Log.IsErrorEnabled) Log.Error("SaveAcrossReference eating exception: ", e);
            }

            if (openApp != null)
            {
              // [5/29/2015] v3.8.5.012: review for session call fix
              refs = openApp.GetSubmission(Convert.ToInt32(sequenVal.Value));
            }

            try
            {
              SaveAcrossReferenceBySub(leaf, refs);
            }
            finally
            {
              openApp?.Dispose();
              // Each object is disposed once: the opened session, then the factory object when it
              // is a different instance.
              if (!ReferenceEquals(createdApp, openApp)) createdApp?.Dispose();
            }
            // Skips the same-application check for a leaf already handled as cross-application.
            continue;
          }
        }

        // Same-application check: takes the first four digits followed by an m1 to m5 folder and
        // compares them with this submission's name; e.g. reference "0002/m1/x.pdf" in submission
        // "0003" looks up sequence 2.
        Match mCurrent = Regex.Match(reference, @"(?<Sequence>[0-9]{4})/m[1-5]/");
        if (mCurrent != null && mCurrent.Success)
        {
          var valSequence = mCurrent.Groups["Sequence"];
          if (valSequence == null || !valSequence.Success)
          {
            continue;
          }


          if (valSequence.Value != Submission.Name)
          {
            ISubmission refs = Submission.Application.GetSubmission(Convert.ToInt32(valSequence.Value));
            if (refs != null)
            {
              //update reference from cross appliation
              SaveAcrossReferenceBySub(leaf, refs);
            }
            else
            {
              // When the referenced sequence is not in this application, the leaf is still marked
              // as a reference, without a reference key, and saved.
              leaf.LeafType = LeafType.Reference;
              leaf.UpdateDb();
            }
          }
        }
      }
    }

    /// <summary>
    /// Resolves duplicate groups within the current submission. A leaf is a candidate only if its
    /// lowercased href contains its parent folder's lowercased leaf path. One candidate, or several
    /// with SetFirstLeafAsOriginal on, makes the first the original; otherwise the group is left as
    /// it is. Every other leaf of the group, candidate or not, becomes a reference to that
    /// original; e.g. in group [A, B, C] where only A's href contains its folder path, B and C
    /// reference A.
    /// </summary>
    protected virtual void SaveCurrentRerence()
    {
      //Need to set all the operation
      foreach (string moduleFreeName in DuplicateLeafPathHash.Keys)
      {
        var leafEnumerable = DuplicateLeafPathHash[moduleFreeName];
        var newLeafEnumerable = new List<ILeafObject>();
        ILeafObject referenceLeaf = null;

        foreach (var newIn in leafEnumerable)
        {
          string folderName = newIn.ParentFolder.LeafPath?.ToLower(); ;
          string hRef = newIn.HRef?.ToLower(); ;
          if (hRef.IndexOf(folderName) > -1)
          {
            newLeafEnumerable.Add(newIn);
          }
        }

        if (newLeafEnumerable.Count == 1 || (SetFirstLeafAsOriginal && newLeafEnumerable.Count > 1))
        {
          referenceLeaf = newLeafEnumerable[0];
        }
        else
        {
          continue;
        }

        // Removing the original from the list keeps it from referencing itself; the list stored in
        // DuplicateLeafPathHash is changed in place.
        leafEnumerable.Remove(referenceLeaf);

        //Set Boundary 
        foreach (var leaf in leafEnumerable)
        {
          UpdateReference(leaf, referenceLeaf);
        }
      }
    }

    /// <summary>
    /// Looks in the given submission for non-reference leaves whose href lies inside this leaf's
    /// DMS path. A single hit, or the first of several when SetFirstLeafAsOriginal is on, becomes
    /// the original for this leaf and for every duplicate of it. A null submission gives no
    /// candidates.
    /// </summary>
    protected virtual void SaveAcrossReferenceBySub(ILeafObject leaf, ISubmission referenceSubmission)
    {
      var previousLeaves = GetLeafByDmsPath(referenceSubmission, leaf.DmsRendition.FullName);
      ILeafObject referenceLeaf = null;

      if (previousLeaves != null && previousLeaves.Length > 0)
      {
        if (previousLeaves.Length == 1 || SetFirstLeafAsOriginal)
        {
          //the first leaf as reference
          referenceLeaf = previousLeaves[0];
        }
      }

      var leaves = new List<ILeafObject>();
      leaves.Add(leaf);
      if (DuplicateLeafPathHash.ContainsKey(leaf.DmsRendition.FullName))
      {
        foreach (var l in DuplicateLeafPathHash[leaf.DmsRendition.FullName])
        {
          //filter itself
          if (l == leaf) continue;

          leaves.Add(l);
        }
        //Remove the duplicated element to make the same duplication error not showing up again
        DuplicateLeafPathHash.Remove(leaf.DmsRendition.FullName);
      }

      foreach (var leaf2 in leaves)
      {
        //can't find the reference leaf
        if (referenceLeaf == null)
        {
          // Without an original, a warning is logged for each leaf except those whose modified
          // leaf has exactly the same href.
          if (leaf2.ModifiedLeaf == null || (leaf2.ModifiedLeaf.HRef != leaf2.HRef))
            _configurationSettings.Logger.ImportWarning(Handle, "Warning.Import.Reference.Original.NotExist.1", leaf2.LeafID);
          continue;
        }

        UpdateReference(leaf2, referenceLeaf);
      }
    }

    /// <summary>
    /// Turns a leaf into a reference to referenceLeaf's ID and saves it. Nulls are ignored, and a
    /// leaf whose ModifiedLeaf has the same href, compared ignoring case, is left untouched. A
    /// checksum difference only adds a warning; the leaf is still converted.
    /// </summary>
    protected virtual void UpdateReference(ILeafObject leafObject, ILeafObject referenceLeaf)
    {
      if ((leafObject == null) || (referenceLeaf == null))
        return;

      if ((leafObject.ModifiedLeaf != null)
          && (String.Compare(leafObject.ModifiedLeaf.HRef, leafObject.HRef, true) == 0)) return;

      if (leafObject.Checksum != referenceLeaf.Checksum)
      {
        _configurationSettings.Logger.ImportWarning(Handle, "Warning.Import.Reference.Checksum.Inconsistent.2",
            leafObject.LeafID, referenceLeaf.LeafID);
      }

      leafObject.LeafType = LeafType.Reference;
      leafObject.ReferenceLeafNodeKey = referenceLeaf.ID;

      // [6/3/2015] v3.8.5.012: review for session call fix
      leafObject.UpdateDb();
    }

    /// <summary>
    /// getting leaf from the submission by dms path
    /// </summary>
    /// <param name="submission"></param>
    /// <param name="dmsFullName"></param>
    /// <returns></returns>
    protected virtual ILeafObject[] GetLeafByDmsPath(ISubmission submission, string dmsFullName)
    {
      // Returns null only for a null submission or an empty path; otherwise returns an array,
      // which is empty when nothing matches.
      if (submission == null || StringHelper.IsNullOrEmpty(dmsFullName, true))
        return null;

      List<ILeafObject> leaves = new List<ILeafObject>();

      //do match in the current submission node and overwrite after screening 
      foreach (ILeafObject leaf in submission.Leaves)
      {
        // Reference leaves and leaves without an href are skipped. A leaf matches when its href,
        // with every "../" removed, occurs in the DMS path after that path is lowercased and its
        // backslashes become slashes; e.g. "App\0002\m1\x.pdf" becomes "app/0002/m1/x.pdf" and
        // matches href "../0002/m1/x.pdf". The href itself is not lowercased, so one with capitals
        // does not match.
        if (string.IsNullOrEmpty(leaf.HRef))
        {
          continue;
        }
        //should not be a reference
        if (leaf.LeafType == LeafType.Reference)
        {
          continue;
        }

        //a valid leaf
        if (dmsFullName.ToLower().Replace('\\', '/').IndexOf(((ILeaf)leaf).HRef.Replace("../", String.Empty)) > -1)
        {
          leaves.Add(leaf);
        }
      }

      return leaves.ToArray();
    }

    /// <summary>
    /// Hook for skipping leaf creation; true in this class.
    /// </summary>
    protected virtual bool CanCreateLeaf(ILeafElement leaf)
    {
      return true;
    }


    /// <summary>
    /// Creates the leaf in its folder with the configured target document type and version; the
    /// submission folder is null when files are not copied.
    /// </summary>
    protected virtual ILeafObject CreateLeaf(IFolder folder, ILeafElement leafElement, IDirectory submissionFolder)
    {
      return folder.CreateLeaf(leafElement, submissionFolder, Settings.TargetDocumentType, Settings.TargetVersion);
    }

    protected virtual IDirectory GetSubmissionFolderFromPath(IDirectoryPath path)
    {
      return CreateDmsDirectory.Invoke().Create(Settings, path);
    }

    /// <summary>
    /// Strips a fixed set of attributes, matched by exact name, from the element and from all its
    /// descendant elements, and also removes any attribute whose name starts with "autotitle" in
    /// any case. RemoveAttribute does nothing for an absent name, so the same list can be applied
    /// to any element.
    /// </summary>
    public void RemoveUnusedAttributes(System.Xml.XmlElement element)
    {
      element.RemoveAttribute("title");

      var propsToRemove = element.Attributes.Cast<System.Xml.XmlAttribute>()
          .Where(attribute => attribute.Name.ToLower().StartsWith("autotitle"));

      if (propsToRemove.Any())
      {
        // The query is copied to a list first, because removing attributes while enumerating the
        // live collection would change it mid-loop.
        foreach (System.Xml.XmlAttribute item in propsToRemove.ToList())
        {
          element.RemoveAttribute(item.Name);
        }
      }

      element.RemoveAttribute("alternatetitle");

      element.RemoveAttribute("templatenodeid");
      element.RemoveAttribute("leafnode");

      //elneren copy
      element.RemoveAttribute("elneren");

      //nodeextension copy
      element.RemoveAttribute("nodeextension");
      element.RemoveAttribute("leafpath");
      element.RemoveAttribute("customfolder");
      element.RemoveAttribute("label");
      element.RemoveAttribute("show");
      element.RemoveAttribute("nodetype");
      element.RemoveAttribute("filename");
      element.RemoveAttribute("isSubFolder");
      element.RemoveAttribute("extendedTitle");
      element.RemoveAttribute("includeEmptyNodes");
      element.RemoveAttribute("dosageformtemp");
      element.RemoveAttribute("dosagestrengthtemp");
      element.RemoveAttribute("fixedTitle");

      //elneren-2015 sorting copy
      element.RemoveAttribute("internalSortOrder");
      element.RemoveAttribute("internalNeedToBeCompiled");
      element.RemoveAttribute("internalLifeCycleOrigin");

      element.RemoveAttribute("isZA32rnodeextension");
      element.RemoveAttribute("novel-excipient");
      
              // Children are copied to an array before recursing, and only element children are
              // visited.
              foreach (XmlNode child in element.ChildNodes.Cast<XmlNode>().ToArray())
              {
                  if(child is System.Xml.XmlElement)
                  RemoveUnusedAttributes((System.Xml.XmlElement) child);
              }
    }

    /// <summary>
    /// Renames elements by template mapping, rewriting the serialized XML and reloading it.
    /// Mappings come from the template-mapping service. If that throws, they are read from the
    /// Mapping files beside the ICH or regional configuration, using the first file whose dtd-type
    /// and dtd-version match type and version ignoring case. Elements without a mapping keep their
    /// names.
    /// </summary>
    public void ReplaceTemplateMappings(XmlDocument xmlDocument, string type, string version, bool isRegional)
    {
      // Collects the distinct element names present, so that only mappings for elements that
      // actually occur are applied.
      XmlNodeList nodeList = xmlDocument.SelectNodes("//*");
      ArrayList nameList = new ArrayList(nodeList.Count / 2);

      foreach (XmlElement element in nodeList)
      {
        if (!nameList.Contains(element.Name)) nameList.Add(element.Name);
      }

      String xml = xmlDocument.OuterXml;

      // [2012-7-30 10-04] support corresponding template-mappings for various ich versions
      ITemplateMapping[] mappings = null;
      try
      {
        mappings = CreateTemplateMapping().GetTemplateMappings();
      }
      catch (Exception e)
      {
        Log.Error(e);
        ITemplateMapping tmMapping = CreateTemplateMapping();
        try
        {
          // [2012-6-1 20-04] support corresponding template-mappings for various ich versions
          System.Configuration.Configuration configuration = null;
          // ICH configurations are looked up by version alone; regional ones by type and version,
          // through a freshly invoked object generator.
          if (!isRegional)
          {
            configuration = ObjectGenerator.GetIchConfiguration(version);
          }
          else
          {
            configuration = GetObjectGenerator().GetConfiguration(type, version);
          }

          string basePath = Path.GetDirectoryName(configuration.FilePath);
          string extConfigPath = Path.Combine(basePath, "Templates", "Mapping");
          // The directory is turned into a URI path and then unescaped, so encoded characters such
          // as %20 return to spaces.
          string templatePath = new Uri(extConfigPath).AbsolutePath;
          templatePath = Uri.UnescapeDataString(templatePath);
          string[] fileArray = Directory.GetFiles(templatePath);
          foreach (string file in fileArray)
          {
            string cacheKey = "MetaData-TemplateXml-" + file;
            // improve performance: only created at startup build
            var cacheManager = CacheFactory().GetCacheManager(typeof(VELTATIA.TRS.Common.Core.Logic.EctdTemplate).FullName);

            // A cached copy is used when present; otherwise the file is loaded from disk for this
            // call only and is not added to the cache.
            var httpContext = cacheManager.GetData(cacheKey) as XmlDocument;
            if (httpContext == null)
            {
              httpContext = new XmlDocument();
              httpContext.Load(file);
            }

            XmlNode ectdxpressMappingNode = httpContext.SelectSingleNode("/ectdxpress-mapping");
            string curtype = string.Empty, curversion = string.Empty;

            // Each non-text child overwrites type and version, so the last such child decides
            // whether this file matches.
            foreach (XmlNode mappingNode in ectdxpressMappingNode.ChildNodes)
            {
              if (mappingNode is XmlWhitespace || mappingNode is XmlText)
              {
                continue;
              }

              curtype = GetAttributeValue(mappingNode, "dtd-type");
              curversion = GetAttributeValue(mappingNode, "dtd-version");
            }

            if (string.Equals(type, curtype, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(version, curversion, StringComparison.OrdinalIgnoreCase))
            {
              XmlNode mappingsnode = httpContext.SelectSingleNode("/ectdxpress-mapping/mappings");
              var temMapping = new List<ITemplateMapping>();
              foreach (XmlNode mappingNode in mappingsnode.ChildNodes)
              {
                if (mappingNode is XmlWhitespace || mappingNode is XmlText || mappingNode is XmlComment)
                {
                  continue;
                }

                var templatenodeid = GetAttributeValue(mappingNode, "templatenodeid");
                var element = GetAttributeValue(mappingNode, "element");
                var module = GetAttributeValue(mappingNode, "module");
                ITemplateMapping tempMapping = CreateTemplateMapping();
                tempMapping.TemplateNodeId = templatenodeid;
                tempMapping.ElementName = element;
                temMapping.Add(tempMapping);
              }

              if (temMapping.Count > 0) //Temporarily allowed firstly
              {
                mappings = temMapping.ToArray();
              }

              // The search stops at the first matching file, even when that file yields no
              // mappings.
              break;
            }
          }
        }
        catch (Exception e1)
        {
          Log.Error(e1);
        }
      }

      // When neither source gives mappings, the document is left unchanged.
      if (mappings == null)
      {
        return;
      }

      foreach (ITemplateMapping temMapping in mappings)
      {
        if (nameList.Contains(temMapping.TemplateNodeId))
        {
          // Opening and closing tags are renamed, with or without attributes. TemplateNodeId is
          // used raw, so any regex metacharacters in it take effect. With id "a" and element "b",
          // "<a x=\"1\">" becomes "<b x=\"1\">" and "</a>" becomes "</b>".
          string reg = string.Format(@"(?<open></?){0}(?<close>[\s/>])", temMapping.TemplateNodeId);
          string val = string.Format(@"${{open}}{0}${{close}}", temMapping.ElementName);
          xml = Regex.Replace(xml, reg, val);
        }
      }

      // Reloading replaces the whole content of xmlDocument, so nodes obtained from it earlier are
      // no longer part of its tree.
      xmlDocument.LoadXml(xml);
    }

    /// <summary>
    /// Returns the value of the first attribute with exactly this name, or an empty string; node
    /// must have an attribute collection.
    /// </summary>
    private string GetAttributeValue(XmlNode node, string attrName)
    {
      string attrValue = string.Empty;

      foreach (XmlAttribute att in node.Attributes)
      {
        if (att.Name == attrName)
        {
          attrValue = att.Value;
          break;
        }
      }
      return attrValue;
    }


    /// <summary>
    /// Generate temp local cashe file. cal by GetLeafObject first.
    /// </summary>
    /// <param name="reader"></param>
    /// <param name="path"></param>
    /// <param name="submissionDirectory"></param>
    /// <param name="settings"></param>
    /// <returns></returns>
    public void GenerateFileFromIndexR022(XmlReader reader, string path, IDirectory submissionDirectory, VELTATIA.TRS.eCTD.Core.Interface.IConfigurationSettings settings, ref ILeafObject leaf, ref bool binaryMode, string templatePath = null)
    {
      // Nothing happens when leaf is null. The content comes from the reader's base64 element
      // text, read in 8192-byte blocks; if nothing is read or reading fails, the PDF at path is
      // fetched from the DMS working submission directory instead. The content is then stored as a
      // rendition in submissionDirectory and the leaf gets its MD5 checksum. When the DMS fetch
      // fails, leaf is set to null, which tells the caller that no file was produced.
      if (leaf == null) return;

      using (TempFile tempFile = new TempFile())
      {
        bool b = false;
        try
        {
          using (System.IO.FileStream outStream = new System.IO.FileStream(tempFile.GetTempFileName(null), System.IO.FileMode.OpenOrCreate,
              System.IO.FileAccess.Write, System.IO.FileShare.None))
          {
            // Output
            const int bufferSize = 8192;
            Byte[] buffer = new Byte[bufferSize];
            Int32 bytesRead = 0;
            while ((bytesRead = reader.ReadElementContentAsBase64(buffer, 0, bufferSize)) > 0)
            {
              b = true;
              outStream.Write(buffer, 0, bytesRead);
            }
          }
        }
        catch
        {
          b = false;
        }

        //return binary in the regular format
        binaryMode = b;
        if (!b)
        {
          using (IDmsMetaRepository dmsMetaRepository = ServiceHelper.Value.GetDmsMetaRepository())
          {
            try
            {
              bool isFileGetted = false;

              // Slashes become backslashes before the DMS lookup, e.g. "m1/x.pdf" becomes
              // "m1\x.pdf".
              path = path.Replace('/', '\\');
              DmsFile df = dmsMetaRepository.FolderGetDmsFileFromPath(settings.DmsWorkingSubmissionDirectory.Handle, path, "pdf");
              if (df != null)
              {
                // When the file found is not the latest, the last entry of its version list is
                // fetched instead.
                if (!df.IsLatest && df.Versions != null && df.Versions.Count > 0)
                  df = dmsMetaRepository.FileGetFileVersionLabel(df, df.Versions.Last());

                // Download a copy to local folder
                dmsMetaRepository.FileGetFile(df, tempFile.FullName, "");

                isFileGetted = true;
              }

              if (!isFileGetted)
              {
                Settings.Logger.ImportError(null, "Error.Import.Leaf.Failed.1", path);
                throw new FileNotFoundException();
              }
            }
            catch (Exception e)
            {
              Log.Error("Cannot get DMS file " + path + " in " + settings.DmsWorkingSubmissionDirectory.FullName + ": ", e);
              tempFile.Dispose();
              leaf = null;
              return;
            }
          }
        }


        using (FileStream fileStream = new FileStream(tempFile.FullName, FileMode.Open, FileAccess.Read, FileShare.None))
        {
          using (IDmsMetaRepository dmsMetaRepository = ServiceHelper.Value.GetDmsMetaRepository())
          {
            // templatePath, when given, replaces path as the rendition's name in the target
            // directory.
            if (!string.IsNullOrEmpty(templatePath))
            {
              path = templatePath;
            }

            var fileVersion = dmsMetaRepository.FolderCreateRenditionWithStream(submissionDirectory.Handle, fileStream,
                path, settings.TargetDocumentType, settings.TargetVersion);
          }
        }

        System.IO.FileInfo file = new System.IO.FileInfo(tempFile.FullName);
        leaf.Checksum = new Crypto().GetMD5(file);

        //need to do it here because it can't "Add" to 
        try
        {
          string st = tempFile.GetTempText();

          if (st != null)
          {
            // Characters 1 to 7 of the temp text, with dashes turned into spaces and the result
            // trimmed, become the version; e.g. "xAB-CDEFG" gives "AB CDEF". Shorter text throws,
            // which is only logged.
            string tstmp = st.Substring(1, 7).Replace("-", " ").Trim();
            leaf.ApplicationVersion = tstmp;
          }
        }
        catch (Exception ex)
        {
          Log.Error("Cannot get version", ex);
        }

        tempFile.Dispose();
      }

    }

    /// <summary>
    /// When we are openeing lifecycle, the href is no more relevant, we should build it up on the fly
    /// </summary>
    /// <param name="isRegional"></param>
    /// <param name="leaf"></param>
    public string GetHRef(bool isRegional, ILeafObject leaf)
    {
      // A blank href gives an empty string. For a regional document, an href starting with the
      // region folder and '/' has every occurrence of that prefix removed, and any other href gets
      // "../../" in front; with folder "r", "r/a.xml" becomes "a.xml" and "m1/a.pdf" becomes
      // "../../m1/a.pdf". Non-regional hrefs are returned unchanged.
      string originalHRef = leaf.HRef;
      if (StringHelper.IsNullOrEmpty(originalHRef, true))
        return String.Empty;

      if (isRegional)
      {
        var regionFolderPath = string.Format("{0}/", Settings.ServerRegion.FolderPath);
        if (originalHRef.StartsWith(regionFolderPath))
          originalHRef = originalHRef.Replace(regionFolderPath, null);
        else if (originalHRef.Length > 0)
          originalHRef = string.Format("../../{0}", originalHRef);
      }
      return originalHRef;
    }

    /// <summary>
    /// Add the given eAEU property to the leaf element
    /// </summary>
    //[2014-12-3] 3.9.6.1 support saving from Context item dictionaries for SPL
    public void SetLeafProperties(XmlElement leafElement, string propertyName, Dictionary<string, string> eaeuProperties)
    {
      // Copies one named property onto the element only when it is present and non-empty, lowering
      // the first letter of the attribute name, e.g. "ProductName" becomes "productName".
      if (eaeuProperties != null && eaeuProperties.ContainsKey(propertyName))
      {
        string propertyValue = eaeuProperties[propertyName];

        if (!string.IsNullOrEmpty(propertyValue))
        {
          leafElement.SetAttribute(char.ToLowerInvariant(propertyName[0]) + propertyName.Substring(1), propertyValue);
        }
      }
    }

    /// <summary>
    /// set leaf modified file attribute.
    /// </summary>
    /// <param name="leaf"></param>
    /// <param name="leafObject"></param>
    /// <param name="isValidation"></param>
    public void SetModifiedFileAttribute(ILeafElement leaf, ILeafObject leafObject, bool isValidation)
    {
      // A path-format modified file is copied as it is; otherwise a link is built from the
      // modified file ID and the original leaf's sequence name, and nothing is set when either is
      // missing.
      if (leafObject.IsModifiedFileInPathFormat)
      {
        leaf.ModifiedFile = leafObject.ModifiedFile;
      }
      else
      {
        string id = leafObject.ModifiedFileID;
        if (StringHelper.IsNullOrEmpty(id, true))
          return;

        ILeafObject originalLeaf = leafObject.ModifiedLeaf;
        if (originalLeaf == null)
          return;

        string sequence = originalLeaf == null ? "0000" : ((ILeaf)originalLeaf).Submission?.Name;

        string reg = string.Empty;
        if (!isValidation)
        {
          // The doubled braces survive the first Format as {0} and {1}; with region file path
          // "r/x.xml", sequence "0001" and id "abc", the regional result is
          // "../../../0001/r/x.xml#abc" and the non-regional one is "../0001/index.xml#abc".
          reg = leaf.IsRegional ? string.Format(@"../../../{{0}}/{0}#{{1}}", (ImportSettings.ServerRegion).FilePath) : "../{0}/index.xml#{1}";
        }
        else
        {
          // Same pattern, with the region taken from the validation settings.
          reg = leaf.IsRegional ? string.Format(@"../../../{{0}}/{0}#{{1}}", (((VELTATIA.TRS.eCTD.Core.Interface.IConfigurationSettings)ValidationSettings).ServerRegion).FilePath) : "../{0}/index.xml#{1}";
        }


        string modifiedFile = string.Format(reg, sequence, id);

        //overide its original value
        leaf.ModifiedFile = modifiedFile;
      }
    }


    public void SetHRef(XmlElement leafElement, IXmlDocument xmlDocument, ILeafObject leaf)
    {
      // Deleted leaves get no href.
      if (leaf.Operation == Operation.Delete)
        return;


      // Regional issue - we need to throw away the Region name from the front of the FilePath
      // in order in analyse and load files, else a null exception is thrown from ICHFileDownloadHandler
      string href = GetHRef(xmlDocument.IsRegional, leaf);

      // The href is written in the schema's XLink namespace.
      leafElement.SetAttribute("href", xmlDocument.Schema.XLinkNamespace, href);
    }

    /// <summary>
    /// Get leaf's situation start, mtype should be in sequence sense
    /// </summary>
    /// <param name="node"></param>
    /// <returns></returns>
    public virtual string GetMediaTypeCode(XmlNode node)
    {
      // Returns the extension, without its dot, of the mediaTypeCode attribute on the node picked
      // by the index selector, e.g. "doc.pdf" gives "pdf". The result is empty when node is null,
      // when the attribute is absent or when its value has no extension. RO22NameSpaceManager must
      // be set beforehand.
      if (node != null)
      {
        XmlNode docCopyBinaryTextNode = node.SelectSingleNode(IndexR022XmlDocument.DocCopyBinaryTextXmlSelector, RO22NameSpaceManager);

        for (int i = 0; i < docCopyBinaryTextNode.Attributes.Count; i++)
        {
          XmlNode attr = docCopyBinaryTextNode.Attributes.Item(i);
          if (attr != null && attr.Name.Equals("mediaTypeCode"))
          {
            return Path.GetExtension(attr.Value).Replace(".", string.Empty);
          }
        }
      }
      return string.Empty;
    }

    /// <summary>
    /// Builds one nested element per description from index onward, each under the one before, and
    /// returns the deepest. nodeExtLeafPaths maps a LeafPath to the element already built for it,
    /// so an existing path is reused and descended into instead of duplicated. E.g. with
    /// descriptions "p/a" then "p/a/b" and an empty map, one node is appended under element for
    /// "p/a" and another under that one for "p/a/b". Any exception is logged and the current
    /// element is returned.
    /// </summary>
    public virtual IXmlElement BuildNodeExtensionStructure(IXmlDocument xmlDocument, bool isValidation, Dictionary<string, string> eaeuProperties, IXmlElement element, List<object> deserializedDocDescs, int index, Dictionary<string, IXmlElement> nodeExtLeafPaths)
    {
      try
      {
        if (index >= deserializedDocDescs.Count)
        {
          return element;
        }

        var theJObj = deserializedDocDescs[index] as JObject;
        // A description that is not a JObject ends the chain at the current element.
        if (theJObj == null) return element;

        bool isSubFolder;
        bool.TryParse(theJObj["IsSubFolder"]?.ToString(), out isSubFolder);

        var key = theJObj["LeafPath"]?.ToString();

        // A missing LeafPath makes this lookup throw, which ends in the catch below.
        if (nodeExtLeafPaths.ContainsKey(key))
        {
          return BuildNodeExtensionStructure(xmlDocument, isValidation, eaeuProperties, nodeExtLeafPaths[key],
             deserializedDocDescs, index + 1, nodeExtLeafPaths);
        }

        var templateHolderNode = GetTemplateHolderNode(xmlDocument, theJObj);

        // Only the first element of the rendered body is used, because the loop returns on its
        // first pass; a body with no elements ends the chain.
        foreach (XmlElement child in templateHolderNode.Cast<XmlElement>().ToArray())
        {
          // Import the node from the other document into this one,
          // if bDeep is true then copy all child nodes
          XmlNode ownChild = xmlDocument.Handle.ImportNode(child, true);

          // The title attribute is copied into a child title element; param and blocktitle are
          // dropped afterwards.
          string theTitle = ((XmlElement)ownChild).GetAttribute("title");

          var theTitleTag = xmlDocument.Handle.CreateElement("title");
          var theTitleValue = xmlDocument.Handle.CreateTextNode(theTitle);
          theTitleTag.AppendChild(theTitleValue);
          ownChild.AppendChild(theTitleTag);

          ((XmlElement)ownChild).RemoveAttribute("param");
          ((XmlElement)ownChild).RemoveAttribute("blocktitle");

          ownChild = element.Handle.AppendChild(ownChild);
          var newElement = new Xml.XmlElement(xmlDocument, (XmlElement)ownChild);

          if (!nodeExtLeafPaths.ContainsKey(key))
          {
            nodeExtLeafPaths.Add(key, newElement);
          }

          return BuildNodeExtensionStructure(xmlDocument, isValidation, eaeuProperties, newElement,
                   deserializedDocDescs, index + 1, nodeExtLeafPaths);
        }
      }
      catch (Exception e)
      {
        Log.Error(e);
      }
      return element;

    }

    /// <summary>
    /// Renders the node-extension template for one description and returns the children of its
    /// first body element; the rendered text must parse as XML and contain a body element.
    /// Placeholders are filled twice: first with XML escaping, then without, over the already
    /// filled text.
    /// </summary>
    protected virtual XmlNodeList GetTemplateHolderNode(IXmlDocument xmlDocument, JObject jObject)
    {
      // Replace all the keys in the string with corresponding metadata values in the leaf object
      var trimMetadataValues = Settings.TrimMetadataValues;
      string templateXMl = xmlDocument.Template.NodeExtension.Handle.TemplateXml;

      //// First replace the attributes with empty value, if so, remove it finally
      templateXMl = ReplaceMetadata(templateXMl, true, trimMetadataValues, jObject);

      string tempStr = ReplaceMetadata(templateXMl, false, trimMetadataValues, jObject);

      // Without trimming, the separator token is removed next to attribute quotes and replaced by
      // a space elsewhere; e.g. "a&&DFDSSEP&&b" becomes "a b", and x="&&DFDSSEP&&v" becomes x="v".
      if (!trimMetadataValues)
      {
        tempStr = tempStr.Replace("&&DFDSSEP&&\"", "\"");
        tempStr = tempStr.Replace("&&DFDSSEP&&[NULL]\"", "\"");
        tempStr = tempStr.Replace("\"&&DFDSSEP&&", "\"");
        tempStr = tempStr.Replace("\"[NULL]&&DFDSSEP&&", "\"");
        tempStr = tempStr.Replace("&&DFDSSEP&&", " ");
      }

      tempStr = tempStr.Replace(@"[Empty]", string.Empty);


      //still have null attribute value
      tempStr = tempStr.Replace(@"[NULL]", null);
      
      var doc = new XmlDocument();
      try
      {
        doc.LoadXml(tempStr);
        // With trimming on, every attribute value in the parsed tree is trimmed, and the separator
        // handling above is skipped.
        if (trimMetadataValues) TrimAttributes(doc);
      }
      catch (System.Xml.XmlException e)
      {
        string val = Settings.Logger.HandleMessageException("GetTemplateHolderNode", e);
        Settings.Logger.CompileError(this, e, "Error.Compile.Metadata.Invalid.2", tempStr, val);
        // Parse errors are reported together with the rendered text and then rethrown.
        throw;
      }
      var evaluatedNodes = doc.GetElementsByTagName("body");
      var host = evaluatedNodes[0];

      return host.ChildNodes;
    }

    /// <summary>
    /// Replace the metadata values
    /// </summary>
    /// <param name="s"></param>
    /// <param name="trimMetadataValues"></param>
    /// <returns></returns>
    public virtual string ReplaceMetadata(string s, bool escape, Boolean trim, JObject jObject)
    {
      // Splits the text into literal runs and ${...} tokens, resolves each token, and joins
      // everything back in the original order.
      var tmpStr = new StringBuilder();
      var matches = SplitTitle(s);
      foreach (string match in matches)
      {
        tmpStr.Append(ReplaceMetadataDetail(match, escape, trim, jObject));
      }
      return tmpStr.ToString();
    }

    /// <summary>
    /// Split text to fields
    /// </summary>
    /// <param name="text"></param>
    /// <returns></returns>
    public virtual ArrayList SplitTitle(string text)
    {
      // E.g. "a ${Title} b" gives ["a ", "${Title}", " b"]. A "${" with no later "}" leaves the
      // rest as one literal run, text without "${" comes back as a single item, and empty input
      // gives an empty list.
      var list = new ArrayList();
      while (true)
      {
        if (string.IsNullOrEmpty(text))
        {
          break;
        }

        int p1 = text.IndexOf("${", 0);
        int p2 = text.IndexOf("}", p1 + 1);

        if (p1 >= 0 && p2 >= 0)
        {
          string before = text.Substring(0, p1);
          string target = text.Substring(p1, p2 - p1 + 1);
          text = text.Substring(p2 + 1);

          if (before.Length > 0) list.Add(before);
          if (target.Length > 0) list.Add(target);
        }
        else
        {
          if (text.Length > 0) list.Add(text);
          break;
        }
      }
      return list;
    }

    /// <summary>
    /// Replace field to text
    /// </summary>
    /// <param name="s"></param>
    /// <param name="trimMetadataValues"></param>
    /// <returns></returns>
    public virtual string ReplaceMetadataDetail(string s, bool escape, Boolean trim, JObject jObject)
    {
      // Only the exact tokens ${Title}, ${LeafPath} and ${IsSubFolder} are read from the JObject,
      // compared case-sensitively. A known token whose value is missing becomes empty, and any
      // other token, such as ${Other}, is turned into [NULL] by the last replacement.
      if (jObject == null)
        return s;

      // if not start with ${ directly replace            
      if (s.IndexOf("${", StringComparison.Ordinal) < 0)
        return s;

      string replaced = s;

      string fieldName = string.Empty;
      string replaceValue = string.Empty;
      if (s.Equals("${Title}"))
      {
        // read from context
        fieldName = "Title";
        replaceValue = jObject["Title"]?.ToString();
      }
      else if (s.Equals("${LeafPath}"))
      {
        // read from context
        fieldName = "LeafPath";
        replaceValue = jObject["LeafPath"]?.ToString();
      }
      else if (s.Equals("${IsSubFolder}"))
      {
        // read from context
        fieldName = "IsSubFolder";
        replaceValue = jObject["IsSubFolder"]?.ToString();
      }

      // SecurityElement.Escape makes the value fit inside XML, e.g. "A&B" becomes "A&amp;B".
      if (escape && replaceValue != null) replaceValue = System.Security.SecurityElement.Escape(replaceValue);

      replaced = replaced.Replace("${" + fieldName + "}", replaceValue);
      replaced = replaced.Replace("${" + fieldName.ToLower() + "}", replaceValue);

      replaced = Regex.Replace(replaced, @"\s[\w-:]+\s*=\s*\""\$\{[^\""]+\}\""", "");	//删除带有空值的属性
      return Regex.Replace(replaced, @"\$\{[^\""}]+\}", "[NULL]");	//查找其它的空值
    }

    /// <summary>
    /// Trims every attribute value of the node and of all its descendants; attributes and children
    /// are copied to arrays first.
    /// </summary>
    private void TrimAttributes(XmlNode node)
    {
      var attributes = node.Attributes;
      if (attributes != null)
      {
              foreach (XmlAttribute attribute in attributes.Cast<XmlAttribute>().ToArray())
              { var val = attribute.Value; if (val != null) attribute.Value = val.Trim(); }
      }

              foreach (XmlNode child in node.ChildNodes.Cast<XmlNode>().ToArray())
              { TrimAttributes(child); }
    }

    /// <summary>
    /// Finds the last doc description with AttKindEnumCode "99", AttKindName "node-extension" and a
    /// non-null AttEnumText, read by reflection, and splits that text into Title/Folder-Name
    /// segments separated by '|'. Each segment appends "/" and its folder to nodeExtPath and adds
    /// an object with its folder, a HasFolder flag, its title and a LeafPath of href plus all
    /// titles so far. E.g. "Title: T1; Folder-Name: F1 | Title: T2; Folder-Name: F2" with href "h"
    /// and nodeExtPath "p" gives LeafPaths "h/T1" and "h/T1/T2" and nodeExtPath "p/F1/F2".
    /// </summary>
    public virtual List<object> ExtractNodeExtensionFromOutput(string href, List<object> docDescs, ref string nodeExtPath)
    {
      string serializedRecord = string.Empty; // format  -> Title: Core Data Sheet - EU; Folder-Name: Core_Data_Sheet_Text - EU | Title: Core Data Sheet - EU; Folder-Name: compiled_PDF_XX
      string title = string.Empty;

      //get field from record set and value to desc
      foreach (var doc in docDescs)
      {
        string attEnumCode = GetPropertyValue(doc, "AttKindEnumCode") as string;
        string attTextValue = GetPropertyValue(doc, "AttEnumText") as string;
        string attKindname = GetPropertyValue(doc, "AttKindName") as string;

        // Find both attEnumCode and attKindname have value and find serialized output folder properties value
        if (attEnumCode != null && attEnumCode == "99" && attKindname != null && attKindname == "node-extension" && attTextValue != null)
        {
          serializedRecord = attTextValue;
        }
      }

      var nodeExtLeafPaths = new List<object>();

      if (!string.IsNullOrEmpty(serializedRecord) && !string.IsNullOrEmpty(serializedRecord))
      {
        // crate the record set of node extension information via serialzied string

        Regex regex = new Regex(@"(?:^|\s*\|\s*)Title:\s*(?<title>.*?)(?=;\s*(?:Folder-Name:|\||$))\s*;(?:\s*Folder-Name:\s*(?<folder>[^|]*?))?(?=\s*\|\s*|$)",
              RegexOptions.Compiled | RegexOptions.CultureInvariant);

        // A segment needs a semicolon after its title to match; without Folder-Name its folder is
        // empty and HasFolder is false, but "/" is still appended to nodeExtPath.
        foreach (Match match in regex.Matches(serializedRecord))
        {
          string folder = match.Groups["folder"].Success ? match.Groups["folder"].Value : "";

          nodeExtPath = nodeExtPath + "/" + folder;
          title = title + "/" + match.Groups["title"].Value;

          nodeExtLeafPaths.Add((new { Folder = folder, HasFolder = !string.IsNullOrEmpty(folder), LeafPath = href + title, Title = match.Groups["title"].Value }));
        }
      }

      return nodeExtLeafPaths;
    }

    /// <summary>
    /// Reads a public property by name and returns null when the object has no such property.
    /// </summary>
    private object GetPropertyValue(object obj, string propName)
    {
      // use Reflection to get the value of the property by name
      var prop = obj.GetType().GetProperty(propName);
      return prop?.GetValue(obj);
    }

    /// <summary>
    /// After the base is disposed, the leaf dictionaries and several factories are cleared, so
    /// AddToLeafPathHash and SaveReference can no longer be used on this instance.
    /// </summary>
    public override void Dispose()
    {
      base.Dispose();

      _leafPathHash = null;
      _duplicateLeafPathHash = null;

      CreateEctdApplication = null;
      CreateMetaData = null;
      CreateDmsDirectory = null;
    }

    #endregion
  }
}
