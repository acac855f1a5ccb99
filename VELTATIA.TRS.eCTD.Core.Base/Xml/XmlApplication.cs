#region Imports

using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.eCTD.Core.Base.Dms;
using VELTATIA.TRS.WCF.DMS.Domain;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Unity;

using ISubmission = VELTATIA.TRS.eCTD.Core.Interface.Agents.ISubmissionBase;
using IConfigurationSettings = VELTATIA.TRS.eCTD.Core.Interface.IConfigurationSettings;
using ILeaf = VELTATIA.TRS.eCTD.Core.Interface.Agents.ILeaf;
using IContext = VELTATIA.TRS.eCTD.Core.Interface.IContext;
using IDirectory = VELTATIA.TRS.eCTD.Core.Interface.Dms.IDirectory;
using IDirectoryPath = VELTATIA.TRS.eCTD.Core.Interface.Dms.IDirectoryPath;
using IPath = VELTATIA.TRS.eCTD.Core.Interface.Dms.IPath;
using IXmlApplication = VELTATIA.TRS.eCTD.Core.Interface.Xml.IXmlApplication;
using IXmlSubmission = VELTATIA.TRS.eCTD.Core.Interface.Xml.IXmlSubmission;
using ISequenceNumber = VELTATIA.TRS.Common.Data.Interface.ISequenceNumber;
using IApplication = VELTATIA.TRS.eCTD.Core.Interface.Agents.IApplicationBase;

#endregion

namespace VELTATIA.TRS.eCTD.Core.Base.Xml
{
    /// <summary>
    /// Root element of an electronic documents tree.
    /// </summary>
    public class XmlApplication : IXmlApplication
    {
        #region Fields
        
        private readonly IConfigurationSettings _settings = null;
        private readonly IDirectoryPath _path = null;
        private readonly DocumentType _documentType = null;
        private readonly string _name = null;
        private ISubmission[] _submissions = null;
        private IDirectory _directory = null;

        #endregion

        #region Constructors

        /// <summary>
        /// Default constructor, neccesarry for Unity.
        /// </summary>
        [InjectionConstructor]
        public XmlApplication()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="XmlApplication"/> class.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="documentType">Type of the document.</param>
        public XmlApplication(IDirectoryPath path, DocumentType documentType, IConfigurationSettings settings)
            : this()
        {
            _path = path;
            _documentType = documentType;
            _settings = settings;

            // The name is captured at construction and the Name setter ignores assignments, so it
            // always reflects the path given here.
            _name = _path.Name;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the array holding all available submissions of this instance.
        /// </summary>
        /// <value>The array of <code>ISubmission</code> instances.</value>
        /// <exception cref="LoginFailedException">Will be thrown when login failed.</exception>
        public ISubmission[] Submissions
        {
            get
            {
                // The list is built once and cached until RefreshSubmissions clears it, so
                // submission folders added in the store afterwards stay invisible until then.
                if (_submissions == null)
                {
                    List<ISubmission> submissions = new List<ISubmission>();

                    Exception loadingException = null;
                    // Open reports its failure through the out parameter rather than by throwing;
                    // only a login failure is rethrown, any other error leaves loadedDirectory
                    // null and yields an empty submission list that is not cached, so the next
                    // access opens the directory again.
                    IDirectory loadedDirectory = CreateDmsDirectory().Open(_settings, _path, out loadingException);

                    if ((loadingException != null) &&
                        (loadingException is LoginFailedException))
                    {
                        throw loadingException;
                    }
                    if (loadedDirectory != null)
                    {
                        foreach (Dms.Directory sub in loadedDirectory.GetDirectories())
                        {
                            string name = sub.Name;

                            // Only folders whose names are all digits count as submissions, e.g.
                            // "0000" or "0012"; "0003-draft" is skipped. The pattern also matches
                            // an empty name.
                            if (Regex.IsMatch(name, "^[0-9]*$"))
                            {
                                submissions.Add(CreateXmlSubmissionWith2Params(this, name));
                            }
                        }
                    }

                    if (loadingException != null)
                    {
                        return submissions.ToArray();
                    }

                    _submissions = submissions.ToArray();
                }

                return _submissions;
            }
        }

        /// <summary>
        /// Refreshes the submissions.
        /// </summary>
        public void RefreshSubmissions()
        {
            _submissions = null;
        }

        #endregion

        #region IApplication Members

        /// <summary>
        /// Gets the native handle of the application.
        /// </summary>
        /// <value>The <code>IEctdApplication</code> instance.</value>
        public VELTATIA.TRS.Common.Core.Interface.IEctdApplication Handle
        {
            get { throw new System.NotImplementedException(); }
        }

        /// <summary>
        /// Gets the permissions assigned.
        /// </summary>
        /// <value>The <code>IPermission</code> instance.</value>
        public VELTATIA.TRS.eCTD.Core.Interface.IPermission Permission
        {
            get { throw new System.NotImplementedException(); }
        }

        /// <summary>
        /// Creates a new submission as child of this instance.
        /// </summary>
        /// <param name="name">Name of the submission.</param>
        /// <param name="auxiliarySubmission">The auxiliary submission.</param>
        /// <returns>
        /// The <code>ISubmission</code> instance created.
        /// </returns>
        public virtual VELTATIA.TRS.eCTD.Core.Interface.Agents.ISubmissionBase CreateSubmission(string name, VELTATIA.TRS.eCTD.Core.Interface.Agents.ISubmissionBase auxiliarySubmission)
        {
            // An existing submission is reused, and when auxiliarySubmission is given it is linked
            // both ways by OpenSubmission before being returned.
            ISubmission result = OpenSubmission(name, auxiliarySubmission);

            if (result == null)
            {
                if (auxiliarySubmission != null)
                {
                    result = CreateXmlSubmissionWith3Params(this, name, auxiliarySubmission);
                }
                else
                {
                    result =
                        CreateXmlSubmissionWith2Params(this, name);
                }
            }

            // Writing into Submissions[i] changes the cached array itself, because the getter
            // returns the same instance. A newly created name that is not yet in the cache is not
            // added here; it only shows up after RefreshSubmissions.
            for (int i = 0; i < Submissions.Length; i++)
            {
                if (Submissions[i].Name == name)
                {
                    Submissions[i] = result;
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the submission adjacent to the submission with a given name (+/- delta).
        /// </summary>
        /// <param name="name">Name of the submission.</param>
        /// <param name="delta">Either <code>+1</code> or <code>-1</code>.</param>
        /// <returns>
        /// The <code>ISubmission</code> instance.
        /// </returns>
        public VELTATIA.TRS.eCTD.Core.Interface.Agents.ISubmissionBase GetAdjacentSubmission(string name, int delta)
        {
            // ToDictionary throws if two submissions share a name. SortedList orders the keys as
            // strings, which matches numeric order only while every name has the same number of
            // digits, e.g. "0009" sorts before "0010" but "9" sorts after "10".
            SortedList xxx = new SortedList(Submissions.ToDictionary(x => x.Name));
            ISubmission result =
                xxx.GetAdjacent<ISubmission>(name, delta);

            return result;
        }

        /// <summary>
        /// Gets or Sets the unique identifier within an RDBMS.
        /// </summary>
        /// <value>The unique identifier.</value>
        public long ID
        {
            get { throw new System.NotImplementedException(); }
            set { throw new System.NotImplementedException(); }
        }

        #endregion

        #region IDmsBasedXmlApplication Members

        /// <summary>
        /// Gets the path of this instance.
        /// </summary>
        public virtual IDirectoryPath Path
        {
            get { return _path; }
        }

        /// <summary>
        /// Gets the type of the document.
        /// </summary>
        /// <value>The type of the document.</value>
        public virtual DocumentType DocumentType
        {
            get { return _documentType; }
        }

        /// <summary>
        /// Returns an "open" submission as child of this instance.
        /// </summary>
        /// <param name="name">Name of the submission.</param>
        /// <param name="auxiliarySubmission">The auxiliary submission.</param>
        /// <returns>
        /// The <code>ISubmission</code> instance created; <code>null</code> if the submission doesn't exist.
        /// </returns>
        public virtual ISubmission OpenSubmission(string name, ISubmission auxiliarySubmission)
        {
            ISubmission result = Submissions.FirstOrDefault(x => x.Name == name);

            if (result != null && auxiliarySubmission != null)
            {
                result.AuxiliarySubmission = auxiliarySubmission;
                auxiliarySubmission.AuxiliarySubmission = result;
            }
            return result;
        }

        #endregion

        #region IAgent Members

        /// <summary>
        /// Gets or Sets the name.
        /// </summary>
        /// <value>The name.</value>
        public virtual string Name
        {
            get { return _name; }

            set { }
        }

        /// <summary>
        /// Gets or Sets the description.
        /// </summary>
        /// <value>The description.</value>
        public virtual string Description
        {
            get { return null; }
            set { throw new System.NotSupportedException(); }
        }

        /// <summary>
        /// Selects a single leaf that is referenced via its href attribute, e.g. "11111-M/index-m.xml#m.1.1".
        /// </summary>
        /// <param name="href">The href attribute to search for.</param>
        /// <param name="selectReferencedTarget">Optionally will select the referenced target instead of the leaf itself.</param>
        /// <returns>
        /// The <code>ILeaf</code> instance
        /// </returns>
        public virtual ILeaf SelectSingleLeaf(
            ILeaf leaf,
            string href, bool selectReferencedTarget)
        {
            ILeaf result = null;

            if (StringHelper.IsNullOrEmpty(href, true))
            {
                return result;
            }

            // Unless selectReferencedTarget is true this method always returns null.
            if (selectReferencedTarget == true)
            {
                // Only a '#' after the last directory separator counts, e.g. in
                // "0003/index.xml#m.1.1" pos1 is beyond pos0 and the super id is "m.1.1"; a '#'
                // inside a folder name is ignored.
                int pos0 = href.LastIndexOfAny(VELTATIA.TRS.Common.Win.IO.Path.DirectorySeparatorChars);
                int pos1 = href.LastIndexOf('#');

                if (pos1 > pos0)
                {
                    string superId = href.Substring(pos1 + 1);

                    if (StringHelper.IsNullOrEmpty(superId, true))
                    {
                        return result;
                    }

                    string fileName = href.Substring(0, pos1);

                    // Cross-references are resolved only into index.xml files; any other target
                    // file yields null.
                    if (fileName.ToLower().EndsWith("index.xml"))
                    {
                        ISequenceNumber seqNo =
                            new SequenceNumber
                            ().FromHRef(fileName);
                        // When no sequence number can be read from the href, the reference is
                        // treated as pointing into the leaf's own submission, so leaf must not be
                        // null in that case.
                        ISubmission sub = seqNo == null ? leaf.Submission : OpenSubmission(seqNo.ToString(), null);
                        return sub == null ? null : sub.SelectSingleLeaf(superId);
                    }
                    else
                    {
                        return result;
                    }
                }
                else
                {
                    return result;
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the settings of this instance.
        /// </summary>
        /// <value>The <code>IConfigurationSettings</code> instance.</value>
        public virtual IConfigurationSettings Settings
        {
            get { return _settings; }
        }

        /// <summary>
        /// Gets the directory.
        /// </summary>
        /// <value>The directory.</value>
        public IDirectory Directory
        {
            get
            {
                // Created lazily on first access and then reused; Settings and Path must already
                // be set, so calling this on an instance built with the parameterless constructor
                // throws.
                if (_directory == null)
                {
                    _directory = CreateDmsDirectoryWithContextString(Settings.Context, Path.FullName);
                }

                return _directory;
            }
        }

        #endregion

        /// <summary>
        /// Gets the list of submissions. Submission instances with database
        /// context are needed. Therefor we cache these instances in a SortedList.
        /// </summary>
        /// <returns></returns>
        public SortedList GetListOfSubmissions()
        {
            // A new SortedList is built on every call from the cached submissions, so changes to
            // the returned list do not affect Submissions.
            return new SortedList(Submissions.ToDictionary(x => x.Name));
        }

        #region IManualFactory Members

        /// <summary>
        /// Creates a new agent instance.
        /// </summary>
        /// <param name="name">Name of the agent.</param>
        /// <param name="settings">The configuration settings.</param>
        /// <returns>
        /// The new agent that was created.
        /// </returns>
        public IApplication Create(string name, IConfigurationSettings settings)
        {
            throw new System.NotSupportedException();
        }

        #endregion


        #region IDisposable Members

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public virtual void Dispose()
        {
            // Clearing the factory delegates means any later access that needs to create a
            // directory or submission throws a NullReferenceException.
            CreateDmsDirectory = null;
            CreateDmsDirectoryWithContextString = null;
            CreateXmlSubmissionWith3Params = null;
            CreateXmlSubmissionWith2Params = null;
            _directory = null;
            _submissions = null;
        }

        #endregion

        #region IApplicationBase Members

        VELTATIA.TRS.Common.Core.Interface.IEctdApplication IApplication.Handle
        {
            get { return Handle; }
            set { throw new System.NotSupportedException(); }
        }

        bool IApplication.Exists(string name)
        {
            return Submissions.Any(x => x.Name == name);
        }

        ISubmission IApplication.Open(ISequenceNumber sequence, ISubmission auxiliarySubmission)
        {
            return OpenSubmission(sequence?.ToString(), auxiliarySubmission);
        }

        ISubmission IApplication.GetSubmission(VELTATIA.TRS.Common.Data.Logic.SequenceNumber sequence)
        {
            return OpenSubmission(sequence?.ToString(), null);
        }

        #endregion

        #region IInjectionResolver

        /// <summary>
        /// The factory properties are filled by Unity property injection and must be set before
        /// Submissions, Directory or CreateSubmission are used.
        /// </summary>
        [Dependency]
        public Func<IDirectory> CreateDmsDirectory
        {
            get;
            set;
        }

        [Dependency]
        public Func<IContext, string, IDirectory> CreateDmsDirectoryWithContextString
        {
            get;
            set;
        }

        [Dependency]
        public Func<IXmlApplication, string, ISubmission, IXmlSubmission> CreateXmlSubmissionWith3Params
        {
            get;
            set;
        }

        [Dependency]
        public Func<IXmlApplication, string, IXmlSubmission> CreateXmlSubmissionWith2Params
        {
            get;
            set;
        }

        #endregion


    }
}
