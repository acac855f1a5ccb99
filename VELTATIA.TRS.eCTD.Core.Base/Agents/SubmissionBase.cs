/*
 * Wraps a stored submission handle as an agent object of an application, exposing its name,
 * sequence, leaves, folders, schemas and template. Most members read through Handle, and the
 * leaf-id lookups also walk the handle's Previous chain, so the newest sequence that defines a
 * leaf id wins. Template, Schemas, leaves and folders are built by Unity-injected factory
 * properties, so those members work only once the container or a caller has assigned the
 * factories. Leaves, the previous submission and the DMS folder are cached lazily in fields, and
 * Dispose clears each cache and factory and disposes the handle.
 */
using System;
using System.Collections;
using AgentInterface = VELTATIA.TRS.eCTD.Core.Interface.Agents;
using CommonCoreInterface = VELTATIA.TRS.Common.Core.Interface;
using CommonCoreLogic = VELTATIA.TRS.Common.Core.Logic;
using DataInterface = VELTATIA.TRS.Common.Data.Interface;
using Dms = VELTATIA.TRS.eCTD.Core.Base.Dms;
using DmsInterface = VELTATIA.TRS.eCTD.Core.Interface.Dms;
using Interface = VELTATIA.TRS.eCTD.Core.Interface;
using Path = VELTATIA.TRS.Common.Win.IO.Path;
using RegionalCoreInterface = VELTATIA.TRS.Common.Region.Core.Base.Interface;
using XmlInterface = VELTATIA.TRS.eCTD.Core.Interface.Xml;

namespace VELTATIA.TRS.eCTD.Core.Base.Agents
{
  public class SubmissionBase : AgentInterface::ISubmissionBase, DataInterface::IIdObject, IDisposable
  {
    /// <summary>
    /// Unity fills the [Dependency] properties when it builds the object; Template calls this one
    /// with the current settings and the regional schema.
    /// </summary>
    [global::Unity.Dependency]
    public Func<Interface::IConfigurationSettings, Interface::ISchema, AgentInterface::ITemplate> GetTeamplate { get; set; }

    /// <summary>
    /// Receives the ICH and regional node-group templates of Handle; Schemas calls it again on
    /// every read, so its result is never cached.
    /// </summary>
    [global::Unity.Dependency]
    public Func<CommonCoreInterface::ITemplate, CommonCoreInterface::ITemplate, Interface::ISchemas> GetSchemas { get; set; }

    /// <summary>
    /// Read from the application by the constructors that take one; the parameterless Unity
    /// constructor leaves it null, and the Application setter does not fill it.
    /// </summary>
    protected Interface::IConfigurationSettings _configurationSettings = null;

    AgentInterface::IApplicationBase _application = null;

    /// <summary>
    /// Backing store shared by Handle and Submission, so assigning Handle also changes what Name
    /// and every handle-based lookup see.
    /// </summary>
    protected CommonCoreInterface::ISubmission _ectdSubmission = null;

    /// <summary>
    /// Gets id of the submission
    /// </summary>
    public long ID
    {
      get
      {
        // With no handle, long.MaxValue is returned instead of throwing, so a submission without a
        // handle still yields an ID.
        if (Handle == null)
          return long.MaxValue;

        return Handle.ID;
      }
      // The id comes only from Handle; setting it always throws NotSupportedException.
      set { throw new NotSupportedException(); }
    }

    public Interface::IConfigurationSettings Settings
    {
      get
      {
        return _configurationSettings;
      }
    }

    /// <summary>
    /// Name falls back to this only while Submission is null; once a handle exists, Handle.Name is
    /// returned instead.
    /// </summary>
    readonly string _name = null;

    #region ISubmission

    /// <summary>
    /// Gets name of the submission
    /// </summary>
    public              string                 Name          { get { return Submission == null ? _name : Handle.Name; } }
    /// <summary>
    /// Pads the handle's number to at least four digits, e.g. 7 becomes "0007" and 123 becomes
    /// "0123", while 12345 stays "12345"; a null Handle throws NullReferenceException.
    /// </summary>
    public              DataInterface::ISequenceNumber Sequence { get { return new VELTATIA.TRS.Common.Data.Logic.SequenceNumber(Handle.SequenceNumber.ToString("0000")); } }
    public              AgentInterface::IRegional[] Regionals { get; protected set; }
    protected virtual   CommonCoreInterface::ISubmission Submission { get { return _ectdSubmission; } }
    public virtual      XmlInterface::IXmlSubmission XmlSubmission { get => _xmlSubmission; }
    public virtual AgentInterface::ISubmissionBase Previous
    {
      get
      {
        // Built once through Create and cached in _previous; the base Create throws
        // ArgumentOutOfRangeException, so a subclass has to override Create before this can return
        // an earlier submission.
        if (_previous == null)
        {
          var previous = Handle.Previous;
          if (previous == null)
            return null;

          _previous = Create(_application, previous, null);
        }
        return _previous;
      }
    }

    protected XmlInterface::IXmlSubmission _xmlSubmission = null;

    protected AgentInterface::ISubmissionBase _previous = null;

    public virtual AgentInterface::ISubmissionBase AuxiliarySubmission
    {
      get { return _xmlSubmission; }
      // Shares _xmlSubmission with XmlSubmission; assigning a value that is not an IXmlSubmission
      // throws InvalidCastException.
      set { _xmlSubmission = (XmlInterface::IXmlSubmission) value; }
    }
    #endregion

    public RegionalCoreInterface::IServerRegionDtd Region { get; }

    /// <summary>
    /// Gets ich + regional template
    /// </summary>
    public AgentInterface::ITemplate Template
    {
      // Reads Schemas first, which needs Handle and both of its node groups, then asks the
      // injected factory for the combined template.
      get { return GetTeamplate(Settings, this.Schemas.Regional); }
    }

    public Interface::ISchemas Schemas
    {
      get { return GetSchemas(Handle.IchNodeGroup.Template, Handle.RegionalNodeGroup.Template); }
    }

    public virtual AgentInterface::ISubmissionBase GetAdjacent(int delta)
    {
      // The application resolves the neighbour from this submission's Name, so the
      // constructor-supplied name is used while no handle is set.
      return this.Application.GetAdjacentSubmission(Name, delta);
    }

    /// <summary>
    /// Gets or sets submission handle
    /// </summary>
    public CommonCoreInterface::ISubmission Handle
    {
      get { return _ectdSubmission; }
      set { _ectdSubmission = value; }
    }

    /// <summary>
    /// Gets application child
    /// </summary>
    public AgentInterface::IApplicationBase Application
    {
      get { return _application; }
      set { _application = value; }
    }

    Leaf[] _leaves = null;

    /// <summary>
    /// Gets folder of the submission
    /// </summary>
    DmsInterface::IDirectory _submissionFolder = null;

    public virtual DmsInterface::IDirectory SubmissionFolder
    {
      get
      {
        // The folder is created only when the settings ask for file copies; otherwise null is
        // returned and the check is repeated on every read.
        if (_submissionFolder == null)
        {
          if (_configurationSettings.CopyFile)
          {
            DmsInterface::IDirectoryPath path = _configurationSettings.DmsCopyPath;

            // The folder path is DmsCopyPath, then the application name, then the submission name,
            // one level each.
            path = path.Combine(Handle.Application.Name);
            path = path.Combine(Handle.Name);

            this._submissionFolder = this.CreateDmsDirectory().Create(_configurationSettings, path);
          }
        }

        return _submissionFolder;
      }
    }

    public virtual Interface::IFolder SelectFolder(AgentInterface::INode node)
    {
      // Walks from the given node up through its parents; the first level whose aliases match
      // folders of the handle decides, and null means no level matched.
      for (var n = node; n != null; n = n.Parent)
      {
        CommonCoreInterface::IFolderObject[] folderObjectedTemplate = Handle.FindFolders(n.Aliases);

        if (folderObjectedTemplate.Length == 0)
          continue;

        Interface::IFolder folder = this.CreateFolder();

        // The original node, not the ancestor that matched, is passed to Select together with the
        // folder candidates found at that ancestor.
        CommonCoreInterface::IFolderObject folderObject =
          folder.Select(Settings, folderObjectedTemplate, node, false);

        return folder.CreateInstance(folderObject, this);
      }

      return null;
    }

    public virtual long GetLeafObjectIdFromLeafId(string leafId)
    {
      // Searches the current sequence, then each earlier one via Previous; 0 means not found, so
      // the first nonzero id, from the newest sequence, wins, and a null Handle yields 0.
      for (CommonCoreInterface::ISubmission sub = Handle; sub != null; sub = sub.Previous)
      {
        long id = sub.GetLeafObjectIdFromLeafId(leafId);
        if (id != 0)
          return id;
      }

      return 0;
    }

    public virtual long GetLeafObjectIdFromLeafIdPreserveLeafID(string leafId)
    {
      for (CommonCoreInterface::ISubmission sub = Handle; sub != null; sub = sub.Previous)
      {
        // Same newest-first walk as GetLeafObjectIdFromLeafId, but each sequence is asked through
        // its PreserveLeafID lookup.
        long id = sub.GetLeafObjectIdFromLeafIdPreserveLeafID(leafId);
        if (id != 0)
          return id;
      }

      return 0;
    }

    public virtual string GetLeafIdFromHRef(string href)
    {
      CommonCoreInterface::ISubmission sub = Handle;
      // Only the current handle is asked; unlike the id lookups, earlier sequences are not
      // searched.
      if (sub == null)
        return null;

      return sub.GetLeafIdFromHRef(href);
    }

    public virtual string GetLeafIdPathFromHRef(string href)
    {
      CommonCoreInterface::ISubmission sub = Handle;
      if (sub == null)
        return null;

      return sub.GetLeafIdPathFromHRef(href);
    }

    /// <summary>
    /// Selects regional by name 
    /// </summary>
    public virtual AgentInterface::IRegional SelectRegional(string regionalName)
    {
      // Exact, case-sensitive name match; the first regional in array order wins.
      foreach (var r in Regionals)
        if (r.RegionalName == regionalName)
          return r;
      return null;
    }

    /// <summary>
    /// Selects leaf of submission
    /// </summary>
    /// <param name="leafId">Leaf id</param>
    /// <returns>Returns leaf or null</returns>
    ///
    public virtual AgentInterface::ILeaf SelectSingleLeaf(string leafId)
    {
      return null;
    }

    /// <summary>
    /// Gets array of submission leaf
    /// </summary>
    Leaf[] Leaves
    {
      get
      {
        // Built once from Handle.Leaves and kept until Dispose, so leaves added to the handle
        // afterwards are not seen by SelectLeaf(FilePath).
        if (_leaves == null)
        {
          CommonCoreLogic::LeafObjectCollection leaves = (Handle.Leaves) as CommonCoreLogic::LeafObjectCollection;
          ArrayList arrayList = new ArrayList(leaves.Count);

          foreach (CommonCoreLogic::LeafObject leafObject in leaves)
            arrayList.Add(this.CreateLeaf2Param((AgentInterface::ISubmissionBase) this, leafObject));

          _leaves = (Leaf[]) arrayList.ToArray(typeof(Leaf));
        }

        return _leaves;
      }
    }

    /// <summary>
    /// Selects leaf in submission
    /// </summary>
    /// <param name="filePath">Leaf path</param>
    /// <returns>Leaf or null</returns>
    public virtual Leaf SelectLeaf(Dms::FilePath filePath)
    {
      foreach (Leaf l in Leaves)
      {
        string linkBase;
        // Placeholders and leaves with no href cannot match a file, so they are skipped.
        if (l.Handle.IsPlaceholder)
          continue;

        linkBase = l.HRef;

        if (linkBase == null || linkBase.Length == 0)
          continue;

        // The href is normalized to the main separator and stripped of leading and trailing
        // backslashes and dots, then matched as a suffix of the file path; e.g. with '/' as the
        // alternate and '\' as the main separator, "../m1/cover.pdf" becomes "m1\cover.pdf", which
        // "C:\seq\0001\m1\cover.pdf" ends with, and the first matching leaf wins.
        linkBase = linkBase.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
        linkBase = linkBase.Trim('\\', '.');
        string fullFileName = filePath.FullName.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
        // EndsWith(string) compares using the current culture and is case-sensitive.
        if (fullFileName.EndsWith(linkBase))
          return l;
      }

      return null;
    }

    /// <summary>
    /// Selects leaf by id
    /// </summary>
    /// <param name="id">Leaf id</param>
    /// <returns>Leaf or null</returns>
    public virtual AgentInterface::ILeaf SelectLeaf(string id)
    {
      CommonCoreInterface::ISubmission submission = Handle;
      if (submission == null)
        return null;

      // Resolved through the handle on each call rather than through the Leaves cache, so the leaf
      // factory runs every time.
      CommonCoreInterface::ILeafObject leafObject = submission.SelectLeaf(id);
      if (leafObject == null)
        return null;
      return this.CreateLeaf2Param((AgentInterface::ISubmissionBase) this, leafObject);
    }


    /// <summary>
    /// Used by Leaves and SelectLeaf(string), always with this instance as the submission argument.
    /// </summary>
    [global::Unity.Dependency]
    public Func<AgentInterface::ISubmissionBase, CommonCoreInterface::ILeafObject, AgentInterface::ILeaf> CreateLeaf2Param { get; set; }

    [global::Unity.Dependency]
    public Func<DmsInterface::IDirectory> CreateDmsDirectory { get; set; }

    [global::Unity.Dependency]
    public Func<Interface::IFolder> CreateFolder { get; set; }

    /// <summary>
    /// Validate submission
    /// </summary>
    /// <param name="logger">Log file</param>
    /// <returns>
    /// True if template is valid, otherwise false
    /// </returns>
    public virtual bool Validate(Interface::ILogger logger)
    {
      return true;
    }

    public virtual string[] RelatedSequenceNumbers
    {
      get
      {
        return new string[0];
      }
    }

    #region Constructors

    /// <summary>
    /// Unity uses this constructor; application, settings and handle stay null, so SubmissionFolder
    /// and Previous need them assigned before use.
    /// </summary>
    [global::Unity.InjectionConstructor]
    public SubmissionBase()
    {
    }

    protected SubmissionBase(AgentInterface::IApplicationBase application)
    {
      // A null application is rejected with NullReferenceException; Settings is read from it once,
      // so reassigning application.Settings later is not seen here.
      if (application == null)
        throw new System.NullReferenceException("Application is null");

      _application = application;
      _configurationSettings = _application?.Settings;
    }

    public SubmissionBase(AgentInterface::IApplicationBase application, CommonCoreInterface::ISubmission submission)
    {
      if (application == null)
        throw new System.NullReferenceException("Application is null");

      _application = application;
      _ectdSubmission = submission;
      _configurationSettings = _application.Settings;
    }
    
    protected SubmissionBase(AgentInterface::IApplicationBase application, XmlInterface::IXmlSubmission xmlSubmission)
        : this(application)
    {
      // Links both ways: the XML submission's AuxiliarySubmission points back here, and this
      // object's AuxiliarySubmission returns it.
      if (xmlSubmission != null)
      {
        _xmlSubmission = xmlSubmission;
        _xmlSubmission.AuxiliarySubmission = this;
      }
    }

    public SubmissionBase(AgentInterface::IApplicationBase application, CommonCoreInterface::ISubmission submission, string name, XmlInterface::IXmlSubmission xmlSubmission)
      : this(application, xmlSubmission)
    {
      // Handle and name are set only after the chained constructor has already linked the XML
      // submission.
      _ectdSubmission = submission;
      _name = name;
    }

    public SubmissionBase(AgentInterface::IApplicationBase application, CommonCoreInterface::ISubmission submission, string name) : this(application)
    {
      _ectdSubmission = submission;
      _name = name;
    }

    public SubmissionBase(AgentInterface::IApplicationBase application, string name) : this(application)
    {
      _name = name;
    }

    public SubmissionBase(AgentInterface::IApplicationBase application, string name, XmlInterface::IXmlSubmission xmlSubmission)
      : this(application, xmlSubmission)
    {
      _name = name;
    }
    #endregion

    public virtual AgentInterface::ISubmissionBase Create(AgentInterface::IApplicationBase application,
      CommonCoreInterface::ISubmission submission, XmlInterface::IXmlSubmission xmlSubmission)
    {
      throw new System.ArgumentOutOfRangeException();
    }

    public virtual AgentInterface::ISubmissionBase Open(AgentInterface::IApplicationBase application, CommonCoreInterface::ISubmission submission, XmlInterface::IXmlSubmission xmlSubmission)
    {
      throw new System.ArgumentOutOfRangeException();
    }

    public virtual bool IsASMFNodeGroup(CommonCoreInterface::INodeGroup nodeGroup, ref bool isRP)
    {
      return false;
    }

    public virtual long GetObjectIdFromLeafIdForImpELNEREN(string leafId)
    {
      // This walk follows PreviousSubForImportELNEREN instead of Previous, so it can cover a different
      // chain of earlier sequences.
      for (CommonCoreInterface::ISubmission sub = Handle; sub != null; sub = sub.PreviousSubForImportELNEREN)
      {
        long id = sub.GetLeafObjectIdFromLeafId(leafId);
        if (id != 0)
          return id;
      }

      return 0;
    }

    public virtual void Dispose()
    {
      // The handle is disposed before _ectdSubmission, the field it reads, is cleared.
      _leaves = null;
      // A non-null Handle has to implement IDisposable, since the cast before its disposal throws
      // InvalidCastException otherwise.
      _configurationSettings = null;
      ((IDisposable)Handle)?.Dispose();
      _ectdSubmission = null;
      _previous = null;
      _submissionFolder = null;
      _xmlSubmission = null;
        // With the injected factories cleared, Template, Schemas, SelectFolder and the leaf
        // lookups have no factories left to call after Dispose.
        GetTeamplate = null;
        GetSchemas = null;
        Regionals = null;
        CreateDmsDirectory = null;
        CreateLeaf2Param = null;
        CreateFolder = null;
    }
  }
}
