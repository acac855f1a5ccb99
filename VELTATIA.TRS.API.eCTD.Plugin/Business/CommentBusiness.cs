/*
 * Serves the comment features of an eCTD application viewer. It builds a tree of comments grouped
 * by submission sequence and document, and returns comment details and lookup lists for types,
 * statuses, users and groups. It also checks delete and mail privileges, and creates, edits,
 * deletes, restores and e-mails comments. The RefreshTree overloads load every comment row of an
 * application, bucket the rows by submission key and hand each bucket to a BuildCommentTree
 * overload, which places nodes through GetCommentNode and FindCommentNodeById; the instance list
 * tempDocname is shared across those calls and records which document paths already have a file
 * node. SendEmail, SendEmailNewComment and ResendEmail build recipient lists the same way and
 * share InitializeSMTPCredential for settings read from the application configuration.
 */
using log4net;
using System.Linq;
using Unity;
using System.Data;
using VELTATIA.TRS.Common.Core.Logic;
using System.Collections;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.eCTD.Core.Interface;
using System.Collections.Generic;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.eCTD.ICH.Base.Logic;
using System;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.Common.Data.Interface.Enums;

using System.Net.Mail;
using VELTATIA.TRS.Common.AuditTrail.Base;
using System.Configuration;
using System.Text;
using VELTATIA.TRS.eCTD.Region.Core.Base.Logic;
using VELTATIA.TRS.Common.Security.Cryptography;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using VELTATIA.TRS.Cache;
using NewCommentModel = VELTATIA.TRS.API.eCTD.Plugin.Models.NewCommentModel;
using EctdApplication = VELTATIA.TRS.Common.Core.Logic.EctdApplication;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    /// <summary>
    /// Collaborators arrive as Unity-injected factories; some are wrapped in properties that call
    /// the factory once and cache the result in a private field, others are called afresh on every
    /// use. LoggedinUser, used throughout, is inherited from BaseLogic.
    /// </summary>
    public class CommentBusiness : BaseLogic
    {
        /// <summary>
        /// Cache behind VELVOVOGroup; stays null until the property is first read with a non-null
        /// GetUserGroup factory.
        /// </summary>
        private UserGroup _isigroup;
        /// <summary>
        /// Cache behind GrantedEctdApplication. It is filled from the same factory as
        /// _igrantedEctdApplication, but each property calls that factory on its own first use.
        /// </summary>
        private IGrantedEctdApplication _grantedEctdApplication;
        private ICustomStatus _customStatusService;
        /// <summary>
        /// Cache behind igrantedEctdApplication; GetGroups writes ProductID onto the cached object,
        /// so that value carries over to later GetGroups and GetUsers calls on this instance.
        /// </summary>
        private IGrantedEctdApplication _igrantedEctdApplication;
        /// <summary>
        /// Cache behind the IComment property. SaveComment writes its fields into this one object,
        /// so successive saves on the same CommentBusiness instance overwrite the same comment
        /// object, including any field a later save does not set.
        /// </summary>
        private IComment _icomment;

        /// <summary>
        /// Used only by GetLeafByLeafId to turn a leaf into a LeafNode model and fetch its group
        /// submission image.
        /// </summary>
        [Dependency]
        public Func<ApplicationExplorer> ApplicationExplorerLogic { get; set; }

        /// <summary>
        /// Called afresh in RefreshTree, GetUsersOrGroupsApplcation and through velvoVoUser; each
        /// call yields a new user object used only to list or fetch users.
        /// </summary>
        [Dependency]
        public Func<TrsUser> CreateTrsUser { get; set; }

        /// <summary>
        /// Lazy, so the generator is created on the first .Value access; every leaf lookup in this
        /// class goes through its GetLeafInfo.
        /// </summary>
        [Dependency]
        public Lazy<IObjectGenerator> ObjectGeneratorService { get; set; }

        [Dependency]
        public Func<UserGroup> GetUserGroup { get; set; }
        /// <summary>
        /// Returns the first object produced by GetUserGroup and keeps reusing it; returns null
        /// while the factory is unset.
        /// </summary>
        public UserGroup VELVOVOGroup
        {
            get
            {
                if (_isigroup == null && GetUserGroup != null)
                {
                    _isigroup = GetUserGroup();
                }
                return _isigroup;
            }
        }
        [Dependency]
        public Func<IGrantedEctdApplication> GetGrantedEctdApplication { get; set; }
        /// <summary>
        /// Same lazy pattern as VELVOVOGroup: the first successful factory call is kept for the
        /// life of this instance.
        /// </summary>
        protected IGrantedEctdApplication GrantedEctdApplication
        {
            get
            {
                if (_grantedEctdApplication == null && GetGrantedEctdApplication != null)
                {
                    _grantedEctdApplication = GetGrantedEctdApplication();
                }
                return _grantedEctdApplication;
            }
        }

        /// <summary>
        /// Resolved under the named registration "eCTDXPress"; CheckCommentPriv invokes it and
        /// discards the result.
        /// </summary>
        [Dependency("eCTDXPress")]
        public Func<GARVANEX.License.Interface.ILicense> License { get; set; }

        [Dependency("eCTDXPress")]
        public Func<ILicenseService> LicenseService { get; set; }

        /// <summary>
        /// One logger for the class, named after the declaring type found by reflection.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        [Dependency]
        public Func<ApplicationController> CreateApplicationController { get; set; }

        /// <summary>
        /// LoadDeletedComments calls this and casts the result to the region EctdApplication type
        /// to reach LoadSimpleApp.
        /// </summary>
        [Dependency]
        public Func<IEctdApplication> GetEctdApplicationFunc { get; set; }

        /// <summary>
        /// DeleteComment uses this to reload the full application and take the leaf from it before
        /// reading that leaf's comments.
        /// </summary>
        [Dependency]
        public Func<Application> GetApplicationFunc { get; set; }

        [Dependency]
        public Func<ICustomStatus> GetCustomStatusService { get; set; }

        /// <summary>
        /// Lazily cached status service; supplies the "Comment Status" and "Comment Type"
        /// collections that map stored IDs to display names.
        /// </summary>
        public ICustomStatus CustomStatusService
        {
            get
            {
                if (_customStatusService == null && GetCustomStatusService != null)
                {
                    _customStatusService = GetCustomStatusService();
                }
                return _customStatusService;
            }
        }

        [Dependency]
        public Func<UserGroup> CreateUserGroup { get; set; }

        /// <summary>
        /// Not cached: every read calls CreateUserGroup and returns a new object, unlike
        /// VELVOVOGroup, which keeps its first one.
        /// </summary>
        private UserGroup velvoVoGroup
        {
            get
            {
                return CreateUserGroup();
            }
        }

        /// <summary>
        /// Read by GetGroups and GetUsers to test whether a security object is granted the leaf's
        /// application.
        /// </summary>
        protected IGrantedEctdApplication igrantedEctdApplication
        {
            get
            {
                if (_igrantedEctdApplication == null && GetGrantedEctdApplication != null)
                {
                    _igrantedEctdApplication = GetGrantedEctdApplication();
                }
                return _igrantedEctdApplication;
            }
        }


        /// <summary>
        /// Not cached: every read calls CreateTrsUser and returns a new user object.
        /// </summary>
        private TrsUser velvoVoUser
        {
            get
            {
                return CreateTrsUser();
            }
        }


        [Dependency]
        public Func<IComment> GetICommentService { get; set; }
        /// <summary>
        /// Lazily cached comment object written by SaveComment; other methods call
        /// GetICommentService directly to get a separate comment object each time.
        /// </summary>
        protected IComment IComment
        {
            get
            {
                if (_icomment == null && GetICommentService != null)
                {
                    _icomment = GetICommentService();
                }
                return _icomment;
            }
        }

        /// <summary>
        /// Used where the full comment list is needed through GetCommentList (RestoreComment,
        /// LoadDeletedComments).
        /// </summary>
        [Dependency]
        public Func<IComment> GetCommentService { get; set; }

        /// <summary>
        /// Static, so it is read once when the type is initialised. When non-empty it replaces the
        /// sender address in every mail path, while the display name still comes from the current
        /// user.
        /// </summary>
        private static readonly string SMTPSender = ConfigurationManager.AppSettings["SMTPSender"];

        /// <summary>
        /// Full document paths that already have a file node. The list overload of BuildCommentTree
        /// clears it at the start of each call; the single-comment overload only adds to it, so its
        /// entries persist until the next list-overload call on this instance.
        /// </summary>
        List<string> tempDocname = new List<string>();
        /// <summary>
        /// Builds the whole comment tree for one application. The root gets an application node
        /// with the application's name, then one node per submission, both as direct root children,
        /// each submission node being filled by BuildCommentTree. The result is an empty node when
        /// no user is logged in, or a root with null Children when there are no comment rows.
        /// </summary>
        public async Task<TrsCommentNode> RefreshTree(IEctdApplication ectdApp, bool _currentAppComments, bool _showClosedComments, string toolTipFormat)
        {
            Hashtable htLatestLifecycles = new Hashtable();
            Hashtable htHelper = new Hashtable();
            Hashtable _htAppTree = new Hashtable();
            Hashtable _htSubTree = new Hashtable();
            Hashtable _htAllComments = new Hashtable();
            Hashtable _allCommentGroup = new Hashtable();
            TrsCommentNode rootNode = new TrsCommentNode();

            // Returns an empty node here, whereas the filtered overload returns null in the same
            // case.
            if (LoggedinUser == null)
            {
                return new TrsCommentNode();
            }
            // Privileges are refreshed before the user object is passed to GetAllCommentsDataSet
            // below.
            LoggedinUser.RefreshPrivileges(LoggedinUser.ProductId);
            try
            {
                // Loaded once and passed to every BuildCommentTree call, which scans it to
                // recognise the "[Closed]" status.
                CustomStatusCollection coll = (CustomStatusCollection)CustomStatusService.GetCustomStatusCollection("Comment Status");
                htLatestLifecycles.Add(1, coll);
                IComment comment = GetICommentService.Invoke();
                DataSet ds = comment.GetAllCommentsDataSet(LoggedinUser, true, ectdApp.ID);
                CommentCollection commentList = new CommentCollection();
                if (ds.Tables[0].Rows.Count > 0)
                {
                    // Maps security object IDs to users and groups so Db2Object can resolve the
                    // author and assignee IDs in each row. Hashtable.Add throws ArgumentException
                    // on a repeated key, so a user and a group sharing an ID end the refresh in
                    // the catch block.
                    Hashtable secHelper = new Hashtable();
                    IList<IUser> users = CreateTrsUser().GetUsers(false);
                    foreach (ISecurityObject so in users)
                    {
                        secHelper.Add(so.ID, so);
                    }
                    ArrayList groups = VELVOVOGroup.GetUserGroups();
                    foreach (ISecurityObject so in groups)
                    {
                        secHelper.Add(so.ID, so);
                    }

                    TrsCommentNode appNode = new TrsCommentNode();
                    appNode.Text = ectdApp.Name;
                    if (rootNode.Children == null)
                    {
                        rootNode.Children = new List<TrsCommentNode>();
                    }
                    rootNode.Children.Add(appNode);
                    _htAppTree.Add(ectdApp.ID, appNode);

                    // Keeps submission keys in first-seen row order; the Hashtable does not
                    // guarantee enumeration order, so this list decides the order in which
                    // submission nodes are filled.
                    ArrayList subKeys = new ArrayList();
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        IComment temp = comment.Db2Object(secHelper, dr);
                        // Tag carries the row's XlinkHref, or an empty string for DB null.
                        // BuildCommentTree groups top-level comments by this path, and
                        // GetCommentNode prefers it over the leaf HRef for the tooltip.
                        temp.Tag = dr["XlinkHref"] == DBNull.Value ? string.Empty : dr["XlinkHref"].ToString();
                        commentList.Add(temp);

                        Int64 subKey = Convert.ToInt64(dr["submissionkey"]);

                        // The first row seen for a submission creates its bucket and node. The
                        // node text is that row's sequence number padded to four digits, e.g. 7
                        // becomes "0007", and the node is keyed by "appId:subKey", e.g.
                        // application 12 with submission 345 gives "12:345".
                        if (!_htAllComments.ContainsKey(subKey))
                        {
                            _htAllComments.Add(subKey, new CommentCollection());
                            TrsCommentNode subNode = new TrsCommentNode();
                            subNode.Text = temp.SequenceNumber.ToString("0000");
                            _htSubTree.Add(ectdApp.ID.ToString() + ":" + subKey.ToString(), subNode);
                            rootNode.Children.Add(subNode);
                            subKeys.Add(subKey);
                        }
                        (_htAllComments[subKey] as CommentCollection).Add(temp as Comment);
                    }
                    foreach (Int64 subKey in subKeys)
                    {
                        TrsCommentNode subNode = _htSubTree[ectdApp.ID.ToString() + ":" + subKey.ToString()] as TrsCommentNode;
                        CommentCollection cmts = _htAllComments[subKey] as CommentCollection;
                        // rootNode is passed as the search root so that replies can be attached to
                        // parent comments anywhere in the tree built so far.
                        BuildCommentTree(rootNode, subNode, cmts, coll, _showClosedComments, toolTipFormat);
                    }
                }
                _allCommentGroup.Add(ectdApp.ID, commentList);
                // All work above runs synchronously; Task.FromResult returns an already completed
                // task.
                return await Task.FromResult(rootNode);
            }
            catch (Exception ex)
            {
                // Logs and rethrows with throw; so the caller sees the original exception and
                // stack.
                log.Error("RefreshTree throws exception", ex);
                throw;
            }
        }

        /// <summary>
        /// Fills one submission node from a bucket of comments. It returns at the first comment
        /// whose four-digit sequence differs from the node text, dropping every later comment in
        /// the bucket. Closed comments are skipped unless requested, top-level comments go under a
        /// file node per document path, and replies go under their parent comment. A reply whose
        /// parent is not yet in the tree, because it comes earlier in the list or the parent was
        /// hidden, is dropped.
        /// </summary>
        private void BuildCommentTree(TrsCommentNode commentTree,
            TrsCommentNode parentAppNode,
            CommentCollection commentList,
            CustomStatusCollection coll,
            bool _showClosedComments, string toolTipFormat)
        {
            if (parentAppNode.Children == null)
            {
                parentAppNode.Children = new List<TrsCommentNode>();
            }
            // Clearing first means a submission node can be rebuilt without duplicating its
            // children.
            parentAppNode.Children.Clear();
            // Cleared per submission, so each submission node gets its own file nodes even when
            // paths repeat across submissions.
            tempDocname.Clear();
            foreach (IComment pc in commentList)
            {
                bool hideclose = false;
                string _subseqNumber = parentAppNode.Text;
                if (_subseqNumber != pc.SequenceNumber.ToString("0000"))
                {
                    return; // Sub: don't exist
                }
                if (!_showClosedComments)
                {
                    // A comment is hidden only when its status ID matches an entry whose name is
                    // exactly "[Closed]".
                    foreach (CustomStatus cs in coll)
                    {
                        if (cs.ID == pc.Status && cs.Name == "[Closed]")
                        {
                            hideclose = true; break;
                        }
                    }
                }
                if (!hideclose)
                {
                    TrsCommentNode commentNode = GetCommentNode(pc, toolTipFormat);
                    // A ParentKey of zero or below marks a top-level comment; anything else is a
                    // reply found by ID.
                    if (pc.ParentKey <= 0)
                    {
                        string commentTag = pc.Tag?.ToString();
                        // A non-empty path not yet recorded creates a file node. Its text is the
                        // last '/' segment and its tooltip the full path, e.g. "m1/us/cover.pdf"
                        // gives text "cover.pdf". An empty or null tag always takes the else
                        // branch.
                        if (!tempDocname.Contains(commentTag) && !string.IsNullOrEmpty(commentTag))
                        {
                            string[] tagPath = commentTag.Split('/');
                            string docName = tagPath[tagPath.Length - 1];
                            TrsCommentNode newNodeFile = new TrsCommentNode { Text = docName };
                            newNodeFile.Tooltip = commentTag;
                            newNodeFile.IsFile = true;
                            newNodeFile.Children = new List<TrsCommentNode>();
                            newNodeFile.Children.Add(commentNode);
                            if (parentAppNode.Children == null)
                            {
                                parentAppNode.Children = new List<TrsCommentNode>();
                            }
                            parentAppNode.Children.Add(newNodeFile);
                            tempDocname.Add(commentTag);
                        }
                        else
                        {
                            // Finds the file node by its tooltip, which holds the full path; if
                            // none matches under this submission node, the comment is added
                            // directly beneath it.
                            var exitingNodeFile = parentAppNode.Children?.Where(chil => chil.Tooltip == commentTag).FirstOrDefault();
                            if (exitingNodeFile != null)
                            {
                                if (exitingNodeFile.Children == null)
                                {
                                    exitingNodeFile.Children = new List<TrsCommentNode>();
                                }
                                exitingNodeFile.Children.Add(commentNode);
                            }
                            else
                            {
                                if (parentAppNode.Children == null)
                                {
                                    parentAppNode.Children = new List<TrsCommentNode>();
                                }
                                parentAppNode.Children.Add(commentNode);
                            }
                        }
                    }
                    else
                    {
                        // Searches from the root's children, so a parent comment under a different
                        // submission node can also match.
                        TrsCommentNode parentNode = FindCommentNodeById(pc.ParentKey, commentTree.Children);
                        if (parentNode != null)
                        {
                            if (parentNode.Children == null)
                            {
                                parentNode.Children = new List<TrsCommentNode>();
                            }
                            parentNode.Children.Add(commentNode);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Builds the display node for one comment: subject as text, a TrsCommentModel tag enriched
        /// from the comment's leaf, a tooltip from toolTipFormat, and an assignment label.
        /// </summary>
        private TrsCommentNode GetCommentNode(IComment comment, string toolTipFormat)
        {
            TrsCommentNode pcn = new TrsCommentNode();
            pcn.Text = comment.Subject;
            // The author falls back to the login name only when both name parts are empty: "" and
            // "" give " " (length 1), while "A" and "" give "A " (length 2), which is kept.
            string author = $"{comment.Author.DataModel.FirstName} {comment.Author.DataModel.LastName}";
            if (author.Length < 2)
            {
                author = comment.Author.Name;
            }

            pcn.Tag = new TrsCommentModel(comment);
            string href = string.Empty;
            // One leaf lookup per comment node; a missing leaf leaves Module null and
            // ApplicationId unset.
            ILeafObject leafnode = ObjectGeneratorService.Value.GetLeafInfo(comment.LeafNodeKey);

            pcn.Tag.Module = leafnode?.Module.ToString();

            if (pcn.Tag != null && leafnode != null)
            {
                pcn.Tag.ApplicationId = leafnode.Submission.Application.ID;
            }

            // Both RefreshTree overloads set Tag to a string before building nodes, so there the
            // href always comes from the row's XlinkHref, even when that is empty.
            if (comment.Tag == null)
            {
                href = leafnode.HRef;
            }
            else
            {
                href = comment.Tag.ToString();
            }
            // Format arguments: {0} four-digit sequence, {1} href, {2} author name, {3} creation
            // date in the current culture's default form.
            pcn.Tooltip = string.Format(
                toolTipFormat,
                comment.SequenceNumber.ToString("0000"), href, author, comment.CreationDate.ToString());
            // Codes 2, 3 and 4 map to Group, User and Private; every other code, including 1, is
            // shown as Public.
            switch (comment.AccessType)
            {
                case 2:
                    pcn.CommentAssignTo = "Group"; break;
                case 3:
                    pcn.CommentAssignTo = "User"; break;
                case 4:
                    pcn.CommentAssignTo = "Private"; break;
                default:
                    pcn.CommentAssignTo = "Public"; break;
            }
            return pcn;
        }

        /// <summary>
        /// Builds a tree for one submission only, optionally narrowed by module. "ALL" uses the
        /// bucket overload; the literal string "null" keeps comments on leaf leafId; any other
        /// value is split on ':' into prefixes, and each comment whose tag starts with a lowercased
        /// prefix is added. Returns null when the application or user is missing.
        /// </summary>
        public async Task<TrsCommentNode> RefreshTree(IEctdApplication app, long leafId, long subId, string module, bool isCmttCurrentApp, bool isShowClosedCmt, string toolTipFormat)
        {
            IEctdApplication ectdApp = app;
            Int64 appId;
            if (app != null) { appId = app.ID; }
            TrsCommentNode rootNode = new TrsCommentNode();
            if (app == null)
            {
                return null;
            }

            // A null or empty module becomes "", which splits to one empty prefix. Every tag
            // starts with "", so every comment of the submission is added one by one.
            module = module ?? string.Empty;
            if (ectdApp == null)
            {
                return null;
            }

            Hashtable htLatestLifecycles = new Hashtable();
            Hashtable htHelper = new Hashtable();
            Hashtable _htAppTree = new Hashtable();
            Hashtable _htSubTree = new Hashtable();
            Hashtable _htAllComments = new Hashtable();
            Hashtable _allCommentGroup = new Hashtable();
            if (LoggedinUser == null)
            {
                return null;
            }
            LoggedinUser.RefreshPrivileges(LoggedinUser.ProductId);
            string[] modules = null;
            if (module != null)
            {
                modules = module.Split(':');
            }            
            try
            {
                CustomStatusCollection coll = (CustomStatusCollection)CustomStatusService.GetCustomStatusCollection("Comment Status");
                htLatestLifecycles.Add(1, coll);
                IComment comment = GetICommentService.Invoke();
                // Rows are still loaded for the whole application; the submission filter is
                // applied per row below.
                DataSet ds = comment.GetAllCommentsDataSet(LoggedinUser, true, app.ID);
                CommentCollection commentList = new CommentCollection();
                if (ds.Tables[0].Rows.Count > 0)
                {
                    Hashtable secHelper = new Hashtable();
                    IList<IUser> users = CreateTrsUser().GetUsers(false);
                    foreach (ISecurityObject so in users)
                    {
                        secHelper.Add(so.ID, so);
                    }
                    ArrayList groups = VELVOVOGroup.GetUserGroups();
                    foreach (ISecurityObject so in groups)
                    {
                        secHelper.Add(so.ID, so);
                    }

                    TrsCommentNode appNode = new TrsCommentNode();
                    appNode.Text = app.Name;
                    if (rootNode.Children == null)
                    {
                        rootNode.Children = new List<TrsCommentNode>();
                    }
                    rootNode.Children.Add(appNode);
                    _htAppTree.Add(app.ID, appNode);

                    ArrayList subKeys = new ArrayList();
                    foreach (System.Data.DataRow dr in ds.Tables[0].Rows)
                    {
                        IComment temp = comment.Db2Object(secHelper, dr);
                        temp.Tag = dr["XlinkHref"] == DBNull.Value ? string.Empty : dr["XlinkHref"].ToString();
                        // Every row is converted and collected before the submission check, so
                        // rows from other submissions are also passed through Db2Object.
                        commentList.Add(temp);

                        Int64 subKey = Convert.ToInt64(dr["submissionkey"]);
                        // Only rows of submission subId pass, so at most one bucket and one
                        // submission node are created.
                        if (subKey != subId)
                        {
                            continue;
                        }

                        if (!_htAllComments.ContainsKey(subKey))
                        {
                            _htAllComments.Add(subKey, new CommentCollection());
                            TrsCommentNode subNode = new TrsCommentNode();
                            subNode.Text = temp.SequenceNumber.ToString("0000");
                            _htSubTree.Add(app.ID.ToString() + ":" + subKey.ToString(), subNode);
                            rootNode.Children.Add(subNode);
                            subKeys.Add(subKey);
                        }
                        (_htAllComments[subKey] as CommentCollection).Add(temp as Comment);
                    }
                    foreach (Int64 subKey in subKeys)
                    {
                        TrsCommentNode subNode = _htSubTree[app.ID.ToString() + ":" + subKey.ToString()] as TrsCommentNode;
                        CommentCollection cmts = _htAllComments[subKey] as CommentCollection;
                        // Exact, case-sensitive match: "all" would be treated as a module prefix.
                        if (module == "ALL")
                        {
                            BuildCommentTree(rootNode, subNode, cmts, coll, isShowClosedCmt, toolTipFormat);
                        }
                        else
                        {
                            // Compares with the four-character text "null", not a null reference,
                            // which was turned into "" earlier.
                            if(module == "null")
                            {
                                foreach (Comment cmt in cmts)
                                {
                                    if(leafId == cmt.LeafNodeKey)
                                    {
                                        // The single-comment overload neither clears the node nor
                                        // tempDocname, so each call appends to what earlier calls
                                        // built.
                                        BuildCommentTree(rootNode, subNode, cmt, coll, isShowClosedCmt, toolTipFormat);
                                    }
                                }
                            }
                            else
                            {
                                foreach (Comment cmt in cmts)
                                {
                                    string tag = cmt.Tag as string;
                                    // Each prefix is tested on its own, so a tag matching two
                                    // listed prefixes, as with "M2:M2", is added twice.
                                    for (int i = 0; i <= modules.Length - 1; i++)
                                    {
                                        // Only the prefix is lowercased and the tag is compared as
                                        // stored, using culture-sensitive StartsWith: "M3" becomes
                                        // "m3" and matches "m3/…", but not a tag starting "M3".
                                        if (tag.StartsWith(modules[i].ToString().ToLower()))
                                        {
                                            BuildCommentTree(rootNode, subNode, cmt, coll, isShowClosedCmt, toolTipFormat);
                                        }
                                    }
                                }
                            }
                            
                        }
                    }
                }
                _allCommentGroup.Add(app.ID, commentList);
                return await Task.FromResult(rootNode);
            }
            catch (Exception ex)
            {
                log.Error("RefreshTree throws exception", ex);
                throw;
            }
        }
        /// <summary>
        /// Places a single comment under the same rules as the bucket overload, returning without
        /// adding it when its sequence differs from the node text or it is closed and hidden.
        /// Because tempDocname is not cleared here, a path recorded by any earlier call makes the
        /// comment look for an existing file node and, if none is under this parent, attach
        /// directly.
        /// </summary>
        private void BuildCommentTree(TrsCommentNode commentTree,
            TrsCommentNode parentAppNode,
            Comment comment,
            CustomStatusCollection coll,
            bool _showClosedComments, string toolTipFormat)
        {
            string _subseqNumber = parentAppNode.Text;
            if (_subseqNumber != comment.SequenceNumber.ToString("0000"))
            {
                return;
            }
            if (!_showClosedComments)
            {
                foreach (ICustomStatus cs in coll)
                {
                    if (cs.ID == comment.Status && cs.Name == "[Closed]")
                    {
                        return;
                    }
                }
            }

            TrsCommentNode commentNode = GetCommentNode(comment, toolTipFormat);
            if (comment.ParentKey <= 0)
            {
                string commentTag = comment.Tag?.ToString();

                if (!tempDocname.Contains(commentTag) && !string.IsNullOrEmpty(commentTag))
                {
                    string[] tagPath = commentTag.Split('/');
                    string docName = tagPath[tagPath.Length - 1];
                    TrsCommentNode newNodeFile = new TrsCommentNode { Text = docName };
                    newNodeFile.Tooltip = commentTag;
                    newNodeFile.IsFile = true;
                    newNodeFile.Children = new List<TrsCommentNode>();
                    newNodeFile.Children.Add(commentNode);
                    if (parentAppNode.Children == null)
                    {
                        parentAppNode.Children = new List<TrsCommentNode>();
                    }
                    parentAppNode.Children.Add(newNodeFile);
                    tempDocname.Add(commentTag);
                }
                else
                {
                    var exitingNodeFile = parentAppNode.Children?.Where(chil => chil.Tooltip == commentTag).FirstOrDefault();
                    if(exitingNodeFile != null)
                    {
                        if(exitingNodeFile.Children == null)
                        {
                            exitingNodeFile.Children = new List<TrsCommentNode>();
                        }
                        exitingNodeFile.Children.Add(commentNode);
                    }
                    else
                    {
                        if (parentAppNode.Children == null)
                        {
                            parentAppNode.Children = new List<TrsCommentNode>();
                        }
                        parentAppNode.Children.Add(commentNode);
                    }                                        
                }
            }
            else
            {
                TrsCommentNode parentNode = FindCommentNodeById(comment.ParentKey, commentTree.Children);
                if (parentNode != null)
                {
                    if (parentNode.Children == null)
                    {
                        parentNode.Children = new List<TrsCommentNode>();
                    }
                    parentNode.Children.Add(commentNode);
                }
            }
        }

        /// <summary>
        /// Returns display details for one comment found among its leaf's comments, or an empty
        /// model when it is not found. Status and type names come from the custom status
        /// collections and stay empty when no ID matches; Editable is true only for the author.
        /// </summary>
        public async Task<TrsCommentDetailsModel> GetCommentInfo(long commentId, long leafId)
        {
            var model = new TrsCommentDetailsModel();

            IComment comment = GetComment(leafId, commentId);
            if (comment == null)
            {
                return await Task.FromResult(model);
            }
            string strStatus = string.Empty;
            CustomStatusCollection coll = (CustomStatusCollection)CustomStatusService.GetCustomStatusCollection("Comment Status");
            foreach (CustomStatus cs in coll)
            {
                if (cs.ID == comment.Status)
                {
                    strStatus = cs.Name; break;
                }
            }
            model.Status = strStatus;
            string strType = string.Empty;
            CustomStatusCollection collType = (CustomStatusCollection)CustomStatusService.GetCustomStatusCollection("Comment Type");
            foreach (CustomStatus cs in collType)
            {
                if (cs.ID == comment.Type)
                {
                    strType = cs.Name; break;
                }
            }
            model.Type = strType;

            // The as cast yields null for a non-user assignee; the variable is read only in the
            // user branch.
            IUser privateUser = comment.AssignedUser as IUser;
            string strUser = string.Empty;
            // Codes here: 1 gives "All", 2 the assigned object's name, 3 the user's full name with
            // login-name fallback, and any other code, including 4, gives an empty string.
            switch (comment.AccessType)
            {
                case 1: model.AssignedTo = "All"; break;
                case 2: model.AssignedTo = comment.AssignedUser.Name; break;
                case 3:
                    strUser = $"{privateUser.DataModel.FirstName} {privateUser.DataModel.LastName}";
                    if (strUser.Length < 2)
                    {
                        strUser = privateUser.Name;
                    }

                    model.AssignedTo = strUser;
                    break;
                default: model.AssignedTo = string.Empty; break;
            }
            // With no leaf, the name fields read "unknown" and Deletable keeps the model's
            // default.
            ILeafObject leaf = ObjectGeneratorService.Value.GetLeafInfo(comment.LeafNodeKey);
            if (leaf != null)
            {
                model.AppName = leaf.Submission.Application.Name;
                model.Seq = leaf.Submission.Name;
                model.LnkLblObjeName = leaf.Name;
                model.ToolTip = leaf.HRef;
                model.Deletable = HasCommentDeletePriv(leaf);
            }
            else
            {
                model.AppName = "unknown";
                model.Seq = "unknown";
                model.LnkLblObjeName = "unknown";
            }
            // A missing user compares against -1, so no author matches and Editable is false.
            model.Editable = comment.Author.ID == (LoggedinUser?.ID ?? -1);
            model.UserKey = comment.Author.ID;
            return await Task.FromResult(model);
        }

        /// <summary>
        /// Grants delete only when the user is granted the leaf's application and the submission
        /// privileges hold the delete-comment right for the leaf's module. A module outside M1–M5
        /// gives false.
        /// </summary>
        private bool HasCommentDeletePriv(ILeafObject leafObj)
        {
            LoggedinUser.RefreshPrivileges(LoggedinUser.ProductId);
            bool delComment = false;
            if (leafObj == null) return false;
            // A fresh object from the factory is used, not the cached properties.
            IGrantedEctdApplication _igrantedApp = GetGrantedEctdApplication.Invoke();

            _igrantedApp = _igrantedApp.GetGrantedApplication(LoggedinUser as ISecurityObject, true, leafObj.Submission.Application.Name);

            if (_igrantedApp != null && _igrantedApp.Application != null)
            {
                IPrivileges privs = leafObj.Submission.Privileges;
                Modules module;
                // For an UNKNOWN module the first two HRef characters are uppercased and parsed as
                // a Modules name, e.g. "m3/…" gives M3. This happens outside the try below, so an
                // unparsable prefix or an HRef shorter than two characters throws to the caller
                // unlogged.
                if (leafObj.Module == Modules.UNKNOWN)
                {
                    string strMod = leafObj.HRef.Substring(0, 2).ToUpper();
                    module = (Modules)Enum.Parse(typeof(Modules), strMod, true);
                }
                else
                {
                    module = leafObj.Module;
                }
                // Only privilege lookups are wrapped; failures are logged and rethrown.
                try
                {
                    switch (module)
                    {
                        case Modules.M1:
                            delComment = privs.GetPrivilege(privs.GetModulePrivEnum(Modules.M1, AccessPrivileges.DELETECOMMENT_M1));
                            break;
                        case Modules.M2:
                            delComment = privs.GetPrivilege(privs.GetModulePrivEnum(Modules.M2, AccessPrivileges.DELETECOMMENT_M2));
                            break;
                        case Modules.M3:
                            delComment = privs.GetPrivilege(privs.GetModulePrivEnum(Modules.M3, AccessPrivileges.DELETECOMMENT_M3));
                            break;
                        case Modules.M4:
                            delComment = privs.GetPrivilege(privs.GetModulePrivEnum(Modules.M4, AccessPrivileges.DELETECOMMENT_M4));
                            break;
                        case Modules.M5:
                            delComment = privs.GetPrivilege(privs.GetModulePrivEnum(Modules.M5, AccessPrivileges.DELETECOMMENT_M4));
                            break;
                    }
                }
                catch (Exception ex)
                {
                    log.Error("HasCommentDeletePriv throws exception", ex);
                    throw;
                }
            }
            return delComment;
        }

        /// <summary>
        /// Resolves the leaf by ID and reports whether the current user may delete its comments.
        /// </summary>
        public async Task<bool> CheckUserHasCommentDeletePriv(long leafId)
        {
            try
            {
                ILeafObject leafObj = ObjectGeneratorService.Value.GetLeafInfo(leafId);
                return await Task.FromResult(HasCommentDeletePriv(leafObj));
            }
            catch (Exception ex)
            {
                log.Error("CheckUserHasCommentDeletePriv throws exception", ex);
                throw;
            }
        }

        /// <summary>
        /// Deletes one comment if the user holds the delete privilege for its leaf, then optionally
        /// mails the assignees. It returns Success when no mail error occurred, Normal with the
        /// error text when mailing failed, and Error with the not-found message when the ID is not
        /// on the leaf or the privilege is missing.
        /// </summary>
        public async Task<object> DeleteComment(long commentId, long leafNodeId, Dictionary<string, string> resources)
        {
            try
            {
                string message = "";
                string error = "";
                IComment comment = GetICommentService.Invoke();
                ILeafObject leafObj = ObjectGeneratorService.Value.GetLeafInfo(leafNodeId);
                // The leaf is reloaded from the full application, and its comments are read from
                // that instance.
                leafObj = (await GetApplicationFunc().GetApplication(leafObj.Submission.Application.ID)).GetLeaf(leafNodeId, null) as ILeafObject;
                IComment[] comments = comment.GetComments(leafObj);
                foreach (IComment pc in comments)
                {
                    if (pc.ID == commentId)
                    {
                        if (HasCommentDeletePriv(leafObj))
                        {
                            pc.DeleteDb();
                            // The count is taken before deletion, so 1 means the deleted comment
                            // was the leaf's last.
                            if (comments.Length == 1)
                            {
                                leafObj.HasComments = false;
                            }

                            if (GetSendMailPrivileges())
                            {
                                var fmtSendEmailSubject = resources["CommentBusiness.SendEmailSubjectFormat"];
                                // Only the in-memory subject is rewritten for the mail, with the
                                // original subject passed as {0} to the resource format.
                                pc.Subject = string.Format(fmtSendEmailSubject, pc.Subject);
                                // error stays empty when nothing was sent on purpose (public or
                                // private comments), which still counts as success.
                                SendEmail(pc, out error, resources);
                            }
                            if (string.IsNullOrEmpty(error))
                            {
                                message = resources["CommentBusiness.DeleteComment.Success"];
                                return await Task.FromResult(new { result = (int)CommentConstants.TrsCommentResult.Success, message = message });
                            }
                            else
                            {
                                message = resources["CommentBusiness.DeleteComment.SendMailFail"];
                                return await Task.FromResult(new { result = (int)CommentConstants.TrsCommentResult.Normal, message = string.Format(message, error) });
                            }
                        }
                    }
                }
                message = resources["CommentController.CommentNotFound"];
                return await Task.FromResult(new { result = (int)CommentConstants.TrsCommentResult.Error, message = message });
            }
            catch (Exception ex)
            {
                log.Error("DeleteComment throws exception", ex);
                throw;
            }
        }
        /// <summary>
        /// Mails a comment to its assignees and reports problems through error instead of throwing.
        /// Public (1) and private (4) comments send nothing and leave error empty. A user assignee
        /// (3) needs an e-mail address, and a group (2) must be activated and have at least one
        /// member with an address. All other failures, SMTP included, become error text.
        /// </summary>
        public void SendEmail(IComment comment, out string error, Dictionary<string, string> resources)
        {
            error = "";
            if (comment.AccessType == 1 || comment.AccessType == 4)
            {
                return;
            }
            string email = string.Empty;
            string content = comment.Note;
            string subject = comment.Subject;
            IUser user = null;
            if (comment.AccessType == 3)
            {
                user = comment.AssignedUser as IUser;
                if (user == null)
                {
                    error = resources["CommentBusiness.SendEmailError.AssignedGroupDeleted"];
                    return;
                }
                email = user.DataModel.Email;
            }
            else if (comment.AccessType == 2)
            {
                UserGroup group = comment.AssignedUser as UserGroup;
                if (group == null || !group.IsActivated)
                {
                    error = resources["CommentBusiness.SendEmailError.AssignedGroupDeleted"];
                    return;
                }
                // Members with empty or null addresses are skipped; the rest are joined as "a;b;c"
                // after trimming the final ';'.
                foreach (IUser u in group.GetRelations(true))
                {
                    if (u.DataModel.Email != null && u.DataModel.Email != string.Empty)
                    {
                        email += string.Format("{0};", u.DataModel.Email);
                    }
                }
                if (email != string.Empty)
                {
                    email = email.TrimEnd(";".ToCharArray()); ;
                }
                else
                {
                    error = resources["CommentBusiness.SendEmailError.GroupHasNoEmail"];
                    return;
                }
            }

            if (email == null || email == string.Empty)
            {
                error = String.Format(resources["CommentBusiness.SendEmailError.EmailUnavailable"], user.Name);
                return;
            }

            try
            {
                // SMTPServer is either "host" or "host:port", split on the first colon only.
                // "host:587" sets port 587, a non-numeric port is ignored and the client keeps its
                // default, and a missing setting yields the Config error.
                string host = ConfigurationManager.AppSettings["SMTPServer"];
                if (host != null)
                {
                    // The sender comes from the login service here, whereas the other two mail
                    // paths use LoggedinUser.
                    IUser sender = ServiceHelper.LoginService.User;
                    // The display name always has two spaces, so an empty middle initial yields
                    // "First  Last".
                    string fromName = sender.DataModel.FirstName + " " + sender.DataModel.MiddleInitial + " " + sender.DataModel.LastName;
                    string fromEmail = !string.IsNullOrEmpty(SMTPSender) ? SMTPSender : sender.DataModel.Email;
                    if (fromEmail.Trim() == string.Empty)
                    {
                        error = resources["CommentBusiness.SendEmailError.CurrentEmailInvalid"];
                        return;
                    }
                    MailAddress from = new MailAddress(fromEmail, fromName);
                    MailMessage mail = new MailMessage();
                    mail.From = from;
                    foreach (string mailto in email.Split(';'))
                    {
                        // Each address is parsed by MailAddress; a malformed one throws
                        // FormatException, which the outer catch turns into error text.
                        MailAddress to = new MailAddress(mailto);
                        mail.To.Add(to);
                    }
                    mail.Subject = subject;
                    mail.BodyEncoding = Encoding.UTF8;
                    mail.IsBodyHtml = false;
                    mail.Body = content;
                    string[] hostsplit = host.Split(":".ToCharArray(), 2);
                    SmtpClient client = new SmtpClient(hostsplit[0]);
                    InitializeSMTPCredential(client);
                    if (hostsplit.Length > 1)
                    {
                        try
                        {
                            client.Port = Convert.ToInt32(hostsplit[1]);
                        }
                        catch (FormatException)
                        {
                        }
                    }
                    client.Send(mail);
                    mail.Dispose();
                    client.Dispose();
                }
                else
                {
                    error = resources["CommentBusiness.SendEmailError.Config"];
                }
            }
            catch (Exception ex)
            {
                log.Error("SendEmail throws exception", ex);
                // The exception message itself becomes the error shown to the caller; nothing is
                // rethrown.
                error = ex.Message;
            }
        }

        /// <summary>
        /// Does not refresh privileges itself; in DeleteComment, HasCommentDeletePriv has just
        /// refreshed them.
        /// </summary>
        private bool GetSendMailPrivileges()
        {
            var combinedPrivs = LoggedinUser.GetCombinedPrivileges("DEFAULT", "", LoggedinUser.ProductId);
            return combinedPrivs != null && combinedPrivs.GetPrivilege(AdminPrivileges.POST_OBJ_LINKED_TO_EMAIL);
        }
        /// <summary>
        /// Finds a comment by scanning the comments of the leaf returned by GetLeafInfo; returns
        /// null when the ID is not among them.
        /// </summary>
        IComment GetComment(long leafNodeId, long commentId)
        {
            IComment comment = GetICommentService.Invoke();
            ILeafObject leafObj = ObjectGeneratorService.Value.GetLeafInfo(leafNodeId);
            IComment[] comments = comment.GetComments(leafObj);
            foreach (IComment pc in comments)
            {
                if (pc.ID == commentId)
                    return pc;
            }
            return null;
        }
        /// <summary>
        /// Returns (name, ID) pairs for every comment type in collection order.
        /// </summary>
        public async Task<ArrayList> GetCommentTypes()
        {
            CustomStatusCollection coll = CustomStatusService.GetCustomStatusCollection("Comment Type") as CustomStatusCollection;
            ArrayList elements = new ArrayList();
            foreach (CustomStatus cs in coll)
            {
                elements.Add(new DictionaryEntry(cs.Name, cs.ID));
            }
            return await Task.FromResult(elements);
        }
        /// <summary>
        /// Returns (name, ID) status pairs for a process type; an unparsable name gives an empty
        /// list. New comments and replies never get "[Closed]", so they cannot start closed; other
        /// process types get every status.
        /// </summary>
        public async Task<ArrayList> GetCommentStatus(string processType)
        {
            ArrayList elements = new ArrayList();
            if (Enum.TryParse(processType, out ProcessType type))
            {
                CustomStatusCollection coll = CustomStatusService.GetCustomStatusCollection("Comment Status") as CustomStatusCollection;
                foreach (CustomStatus cs in coll)
                {
                    if ((type == ProcessType.NewComment || type == ProcessType.ReplyComment) && cs.Name == "[Closed]")
                    {
                        continue;
                    }
                    else
                    {
                        elements.Add(new DictionaryEntry(cs.Name, cs.ID));
                    }
                }
                return await Task.FromResult(elements);
            }
            return await Task.FromResult(elements);
        }
        /// <summary>
        /// Refreshes privileges first, then reports whether the combined "DEFAULT" privileges allow
        /// mailing posted objects; false when there are no combined privileges.
        /// </summary>
        public async Task<bool> GetSendMailPriv()
        {
            LoggedinUser.RefreshPrivileges(LoggedinUser.ProductId);
            bool retVal = false;
            IPrivileges combinedPrivs = LoggedinUser.GetCombinedPrivileges("DEFAULT", "", LoggedinUser.ProductId);
            if (combinedPrivs != null)
            {
                retVal = combinedPrivs.GetPrivilege(AdminPrivileges.POST_OBJ_LINKED_TO_EMAIL);
            }

            return await Task.FromResult(retVal);
        }
        /// <summary>
        /// Lists activated groups that are granted the leaf's application, as (name, ID) pairs;
        /// empty when the leaf or the group list is missing.
        /// </summary>
        public async Task<ArrayList> GetGroups(long leafNodeKey)
        {
            ArrayList elements = new ArrayList();
            ILeafObject leafObj = ObjectGeneratorService.Value.GetLeafInfo(leafNodeKey);
            ArrayList groups = velvoVoGroup.GetUserGroups();
            if (leafObj != null && groups != null)
            {
                // Product ID must be set before GetGrantedApplication runs; it stays on the cached
                // object afterwards.
                igrantedEctdApplication.ProductID = LoggedinUser.ProductId;
                foreach (ISecurityObject so in groups)
                {
                    if (igrantedEctdApplication.GetGrantedApplication(so, true, leafObj.Submission.Application.Name) != null)
                    {
                        UserGroup ug = so as UserGroup;
                        if (ug.IsActivated)
                        {
                            elements.Add(new DictionaryEntry(so.Name, so.ID));
                        }
                    }
                }
            }
            return await Task.FromResult(elements);
        }
        /// <summary>
        /// Lists activated users granted the leaf's application as (full name, ID) pairs, falling
        /// back to the login name when both name parts are empty. Users whose data model is missing
        /// are skipped.
        /// </summary>
        public async Task<ArrayList> GetUsers(long leafNodeKey)
        {
            ArrayList elements = new ArrayList();
            ILeafObject leafObj = ObjectGeneratorService.Value.GetLeafInfo(leafNodeKey);
            string fullName = string.Empty;
            IList<IUser> users = velvoVoUser.GetUsers(false);
            if (users != null && leafObj != null)
            {
                foreach (ISecurityObject so in users)
                {
                    // Uses the cached igrantedEctdApplication, whose ProductID is set only by
                    // GetGroups.
                    if (igrantedEctdApplication.GetGrantedApplication(so, true, leafObj.Submission.Application.Name) != null)
                    {
                        IWCFObject<VelvovoUsergroup> user = so as IWCFObject<VelvovoUsergroup>;
                        if (user != null && user.DataModel != null)
                        {
                            IUser _user = so as IUser;
                            if (_user.IsActivated)
                            {
                                fullName = $"{user.DataModel.FirstName} {user.DataModel.LastName}";
                                if (fullName.Length < 2)
                                {
                                    fullName = _user.Name;
                                }

                                elements.Add(new DictionaryEntry(fullName, so.ID));
                            }
                        }
                    }
                }
            }
            return await Task.FromResult(elements);
        }

        /// <summary>
        /// Restores a deleted comment: a fresh comment object gets the key and, if found in the
        /// user's comment list, the stored subject, then UnDeleteDb runs. When the ID is not in the
        /// list, UnDeleteDb still runs with the subject unset. Returns true or rethrows after
        /// logging.
        /// </summary>
        public async Task<bool> RestoreComment(long commentId)
        {
            try
            {
                IComment comment = GetICommentService.Invoke();
                comment.DataModel.CommentKey = commentId;

                IUser user = ServiceHelper.LoginService.User;

                CommentCollection coll = GetCommentService.Invoke().GetCommentList(user, true, true) as CommentCollection;

                foreach (IComment c in coll)
                {
                    if (c.ID == commentId)
                    {
                        comment.DataModel.Subject = c.Subject;
                        break;
                    }
                }
                comment.UnDeleteDb();
                return await Task.FromResult(true);                
            }
            catch (Exception ex)
            {
                log.Error("RestoreComment throws exception", ex);
                throw;
            }
        }
        /// <summary>
        /// Lists deleted comments of one application: comments from the user's GetCommentList whose
        /// submission belongs to the application, labelled with status, type, assignee and
        /// sequence. Comments whose leaf can no longer be found are left out, and a missing
        /// application gives an empty list.
        /// </summary>
        public async Task<List<DeletedComment>> LoadDeletedComments(long applicationKey)
        {
            List<DeletedComment> deletedComments = new List<DeletedComment>();
            IEctdApplication appTemp = GetEctdApplicationFunc();
            IEctdApplication application = (appTemp as VELTATIA.TRS.eCTD.Region.Core.Base.Logic.EctdApplication).LoadSimpleApp(applicationKey, false);
            if (application == null)
            {
                return await Task.FromResult(deletedComments);
            }

            ArrayList ValidStatuses = new ArrayList();
            ICustomStatus cStatus = GetCustomStatusService.Invoke();
            IUser user = ServiceHelper.LoginService.User;
            CommentCollection commentCollection = GetCommentService.Invoke().GetCommentList(user, true, true) as CommentCollection;
            // Submission keys of the application; each comment is kept only if its SubmissionKey
            // is among them.
            long[] subKeys = application.AllSubmissions.Cast<ISubmission>().Select(t => t.ID).ToArray();

            foreach (IComment comment in commentCollection)
            {
                if (subKeys.Any(sub => sub == comment.DataModel.SubmissionKey))
                {
                    var cStatusCollName = "Comment Status";
                    // Both collections are reloaded for every matching comment; coll is reused for
                    // the type lookup below.
                    CustomStatusCollection coll = cStatus.GetCustomStatusCollection(cStatusCollName) as CustomStatusCollection;

                    var delComment = new DeletedComment();
                    delComment.Subject = comment.Subject;

                    // Labels keep a trailing space, e.g. "User {name} "; codes outside 1–4 become
                    // "[Unknown]".
                    switch (comment.AccessType)
                    {
                        case 1:
                            delComment.AssignedTo = "All"; break;
                        case 3:
                            delComment.AssignedTo = $"User {comment.AssignedUser.Name} "; break;
                        case 2:
                            delComment.AssignedTo = $"Group {comment.AssignedUser.Name} "; break;
                        case 4:
                            delComment.AssignedTo = "Private"; break;
                        default:
                            delComment.AssignedTo = "[Unknown]"; break;
                    }

                    string strType = string.Empty;
                    string strStatus = string.Empty;
                    foreach (CustomStatus cs in coll)
                    {
                        if (cs.ID == comment.Status)
                        {
                            strStatus = cs.Name; break;
                        }
                    }
                    coll = cStatus.GetCustomStatusCollection("Comment Type") as CustomStatusCollection;
                    foreach (CustomStatus cs in coll)
                    {
                        if (cs.ID == comment.Type)
                        {
                            strType = cs.Name; break;
                        }
                    }
                    delComment.Type = strType;
                    delComment.Status = strStatus;

                    ILeafObject leaf = ObjectGeneratorService.Value.GetLeafInfo(comment.LeafNodeKey);
                    if (leaf != null)
                    {
                        delComment.ObjectName = leaf.Name;
                        delComment.ApplicationName = leaf.Submission.Application.Name;
                        // Sequence is the name of the application submission whose ID matches the
                        // leaf's submission, or null if none does.
                        delComment.Sequence = application.AllSubmissions.Cast<ISubmission>().Where(s => s.ID == leaf.Submission.ID).Select(t => t.Name).FirstOrDefault();
                        delComment.CommentId = comment.ID;
                        delComment.ParentKey = comment.ParentKey;
                        deletedComments.Add(delComment);
                    }
                }
            }
            return await Task.FromResult(deletedComments);
        }

        /// <summary>
        /// Creates or updates a comment from the model. It returns null when the process type does
        /// not parse or InputIsValid fails. Otherwise it fills the cached IComment, writes it with
        /// InsertDb or UpdateDb, records audit entries and optionally sends mail. The result is
        /// Normal with the mail error when mailing failed, else Success with the add or update
        /// message.
        /// </summary>
        public async Task<object> SaveComment(NewCommentModel model, Dictionary<string, string> resources)
        {
            string emailResult = "";
            object result = null;
            if(!Enum.TryParse(model.ProcessType, out ProcessType processType))
            {
                return null;
            }
            if (!InputIsValid(processType, model))
            {
                return null;
            }
            // Fields are written onto the single cached IComment object, so anything not assigned
            // here keeps its value from an earlier save on this instance.
            IComment.LeafNodeKey = model.LeafNodeKey;
            IComment.ParentKey = model.ParentKey;
            if (processType == ProcessType.ReplyComment)
            {
                // Replies store model.Reply as the note; new and edited comments store model.Note.
                IComment.Note = model.Reply;
            }
            else
            {
                IComment.Note = model.Note;
            }
            IComment.Subject = model.Subject;
            IComment.Status = Convert.ToInt64(model.Status);
            IComment.AttachedFile = "none";
            IComment.Type = Convert.ToInt64(model.Type);
            IComment.CreationDate = DateTime.Now;
            IComment.Author = LoggedinUser;
            ILeafObject leaf = ObjectGeneratorService.Value.GetLeafInfo(IComment.LeafNodeKey);

            log.Debug("Create comment for leaf: " + leaf.Name + " with subject: " + IComment.Subject);
            IComment.AccessType = model.AccessType;
            // Assignee by access type: 4 is the author, 3 a user by model.UserId, 2 a group by
            // model.GroupId. If the lookup returns null, AssignedUser is left as it was.
            if (IComment.AccessType == 4)
            { // Private
                IComment.AssignedUser = LoggedinUser;
            }
            else if (IComment.AccessType == 3)
            {// User
                IUser user = velvoVoUser.GetUser(model.UserId, true);
                if (user != null)
                {
                    IComment.AssignedUser = user;
                }
            }
            else if (IComment.AccessType == 2)
            {// Group
                UserGroup group = velvoVoGroup.GetUserGroup(model.GroupId);
                if (group != null)
                {
                    IComment.AssignedUser = group;
                }
            }
            try
            {
                if (model.IsModify)
                {
                    // The model's key selects which stored comment UpdateDb overwrites.
                    IComment.ID = model.CommentKey;
                    IComment.UpdateDb();                    
                    // One audit entry per changed field, each with the field label, old value, new
                    // value and leaf href, so changing both status and note writes two entries.
                    if (model.IsChangeStatus)
                    {
                        ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(IComment.ID, 5, "AuditTrail.Comment.Modified.4", new string[] { "Status", model.OldStatus, model.NewStatus, leaf.HRef }));
                    }
                    if (model.IsChangeType)
                    {
                        ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(IComment.ID, 5, "AuditTrail.Comment.Modified.4", new string[] { "Type", model.OldType, model.NewType, leaf.HRef }));
                    }
                    if (model.IsChangeNote)
                    {
                        ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(IComment.ID, 5, "AuditTrail.Comment.Modified.4", new string[] { "Note", model.OldNote, model.NewNote, leaf.HRef }));
                    }
                }
                else
                {
                    IComment.InsertDb();
                    log.Debug("Create comment " + IComment.Subject + " successfully");

                    // ParentKey 0 is audited as a new comment, any other value as a reply.
                    if (IComment.ParentKey == 0)
                    {
                        ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(IComment.ID, 5, "AuditTrail.Comment.Added.2", new string[] { IComment.Subject, leaf.HRef }));
                    }
                    else
                    {
                        ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(IComment.ID, 5, "AuditTrail.Comment.Replied.2", new string[] { IComment.Subject, leaf.HRef }));
                    }
                }
                // Mail is sent only after the database write, so a mail failure changes the result
                // message but does not undo the save.
                if (model.IsSendEmail)
                {
                    SendEmailNewComment(IComment, out emailResult, resources);
                    if (!string.IsNullOrEmpty(emailResult))
                    {
                        result = new { result = (int)CommentConstants.TrsCommentResult.Normal, message = emailResult, comment = new TrsCommentModel(IComment) };
                    }
                }

            }
            catch (Exception ex)
            {
                log.Error("SaveComment throws exception", ex);
                throw;
            }
            if (result == null)
            {
                if (model.IsModify)
                {
                    result = new { result = (int)CommentConstants.TrsCommentResult.Success, message = resources["CommentBusiness.UpdateCommentSuccess"], comment = new TrsCommentModel(IComment) };
                }
                else
                {
                    result = new { result = (int)CommentConstants.TrsCommentResult.Success, message = resources["CommentBusiness.AddCommentSuccess"], comment = new TrsCommentModel(IComment) };
                }
            }
            return await Task.FromResult(result);
        }
        /// <summary>
        /// Mails a newly saved comment. The body is the resource header filled with application,
        /// submission and leaf names, followed by the note; the header is left out when the leaf is
        /// missing. Only user (3) and group (2) assignees have recipients; other access types end
        /// with the EmailNotAvailable error. Any exception becomes the Config error, not the
        /// exception message.
        /// </summary>
        void SendEmailNewComment(IComment comment, out string error, Dictionary<string, string> resources)
        {
            error = "";
            ILeafObject leaf = ObjectGeneratorService.Value.GetLeafInfo(comment.LeafNodeKey);
            string email = string.Empty;
            string content = string.Empty;

            if (leaf != null)
            {
                content = String.Format(
                    resources["CommentBusiness.MainBodyFomat"],
                    leaf.Submission.Application.Name,
                    leaf.Submission.Name, leaf.Name);
            }
            // Appended directly, so the header resource must supply its own separator before the
            // note.
            content += comment.Note;
            string subject = comment.Subject;
            if (comment.AccessType == 3)
            {
                IUser privateUser = comment.AssignedUser as IUser;
                email = privateUser.DataModel.Email;
            }
            else if (comment.AccessType == 2)
            {
                IGroup gr = comment.AssignedUser as IGroup;
                foreach (IUser u in gr.GetRelations(true))
                {
                    if (u.DataModel.Email != null && u.DataModel.Email != string.Empty)
                    {
                        email += string.Format("{0};", u.DataModel.Email);
                    }
                }
                if (email != string.Empty)
                {
                    email = email.TrimEnd(";".ToCharArray()); ;
                }
            }

            if (email == null || email == string.Empty)
            {
                error = resources["CommentBusiness.SendEmailError.EmailNotAvailable"];
                return;
            }

            try
            {
                string host = ConfigurationManager.AppSettings["SMTPServer"];
                if (host != null)
                {
                    IUser sender = LoggedinUser;
                    string fromName = sender.DataModel.FirstName + " " + sender.DataModel.MiddleInitial + " " + sender.DataModel.LastName;
                    string fromEmail = !string.IsNullOrEmpty(SMTPSender) ? SMTPSender : sender.DataModel.Email;
                    if (fromEmail.Trim() == string.Empty)
                    {
                        error = resources["CommentBusiness.SendEmailError.CurrentEmailInvalid"];
                        return;
                    }
                    MailAddress from = new MailAddress(fromEmail, fromName);

                    MailMessage mail = new MailMessage();
                    mail.From = from;
                    foreach (string mailto in email.Split(';'))
                    {
                        // The string overload parses the address; a malformed one throws, and the
                        // catch reports it as the Config error.
                        mail.To.Add(mailto);
                    }
                    mail.Subject = subject;
                    mail.BodyEncoding = Encoding.UTF8;
                    mail.IsBodyHtml = false;
                    mail.Body = content;

                    string[] hostsplit = host.Split(":".ToCharArray(), 2);
                    SmtpClient client = new SmtpClient(hostsplit[0]);
                    InitializeSMTPCredential(client);
                    if (hostsplit.Length > 1)
                    {
                        try
                        {
                            client.Port = Convert.ToInt32(hostsplit[1]);
                        }
                        catch (FormatException e)
                        {
                            // A non-numeric port is logged and the client keeps its default port.
                            log.Error(e);
                        }
                    }
                    client.Send(mail);
                    mail.Dispose();
                    client.Dispose();
                }
                else
                {
                    error = resources["CommentBusiness.SendEmailError.Config"];
                }
            }
            catch (Exception ex)
            {
                log.Error("SendEmailNewComment throws exception", ex);
                error = resources["CommentBusiness.SendEmailError.Config"];
            }
        }
        /// <summary>
        /// Runs every check without returning early; any failure makes the result false. Requires a
        /// non-blank subject, a non-blank note for new or edited comments, a non-blank reply for
        /// replies, non-zero status and type, and a user or group ID when the access type is 3 or
        /// 2.
        /// </summary>
        bool InputIsValid(ProcessType processType, NewCommentModel model)
        {
            bool valid = true;
            if (model.Subject == string.Empty)
            {
                valid = false;
            }
            else if (model.Subject.Trim() == string.Empty)
            {
                valid = false;
            }
            if (processType == ProcessType.NewComment || processType == ProcessType.EditComment)
            {
                if (string.IsNullOrEmpty(model.Note.Trim()))
                {
                    valid = false;
                }
            }
            if (processType == ProcessType.ReplyComment && string.IsNullOrEmpty(model.Reply.Trim()))
            {
                valid = false;
            }
            if (model.Status == 0)
            {
                valid = false;
            }
            if (model.Type == 0)
            {
                valid = false;
            }
            if (model.AccessType == 3 && model.UserId == 0)
            {
                valid = false;
            }
            else if (model.AccessType == 2 && model.GroupId == 0)
            {
                valid = false;
            }
            return valid;
        }

        /// <summary>
        /// Invokes the licence factory and discards its result; returns true unless that call
        /// throws.
        /// </summary>
        public Task<bool> CheckCommentPriv()
        {
            License();
            return Task.FromResult(true);
        }

        /// <summary>
        /// Converts a leaf into a LeafNode for the client, adding its group submission image, ID,
        /// title, four-digit sequence and submission key (0 when the leaf has no submission).
        /// </summary>
        public Task<LeafNode> GetLeafByLeafId(long leafId)
        {
            var leaf = ObjectGeneratorService.Value.GetLeafInfo(leafId);
            ApplicationExplorer plugin = ApplicationExplorerLogic();
            LeafNode node = plugin.Convert2LeafNodeModel(leaf);
            node.GroupSubmissionImage = plugin.GetGroupSubmissionImage(leaf.Submission);
            node.Id = leaf.ID;
            node.Title = leaf.Title;
            node.Sequence = leaf?.Submission?.SequenceNumber.ToString("0000");
            node.SubmissionKey = leaf.Submission?.ID ?? 0;
            return Task.FromResult(node);
        }

        /// <summary>
        /// Releases the injected factory references before BaseLogic's own cleanup.
        /// </summary>
        public override void Dispose()
        {
            CreateTrsUser = null;
            ObjectGeneratorService = null;
            GetUserGroup = null;
            GetGrantedEctdApplication = null;
            GetCustomStatusService = null;
            GetICommentService = null;
            ApplicationExplorerLogic = null;
            base.Dispose();
        }

        /// <summary>
        /// Returns the first node whose tag ID matches, depth first. Matching starts two levels
        /// below each given node: for a submission node that is the comments inside its file nodes
        /// and the replies of comments placed directly beneath it.
        /// </summary>
        public TrsCommentNode FindCommentNodeById(Int64 ID, IList<TrsCommentNode> Children)
        {
            foreach (TrsCommentNode node in Children)
            {
                if (node.Children != null)
                {
                    foreach (TrsCommentNode chil in node.Children)
                    {
                        // A child without children contributes nothing instead of failing the
                        // loop.
                        foreach (TrsCommentNode cmt in chil.Children ?? new List<TrsCommentNode>())
                        {
                            var result = RecurFindCommentNodeById(cmt, ID);
                            if (result != null)
                            {
                                return result;
                            }
                        }

                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Pre-order search: the node itself is tested first, then each child subtree in order,
        /// stopping at the first match. Every visited node must carry a tag.
        /// </summary>
        private TrsCommentNode RecurFindCommentNodeById(TrsCommentNode node, Int64 ID)
        {
            if (node.Tag.ID == ID)
            {
                return node;
            }
            if (node.Children == null)
            {
                return null;
            }

            foreach (TrsCommentNode chil in node.Children)
            {
                var children = RecurFindCommentNodeById(chil, ID);
                if (children != null)
                {
                    return children;
                }
            }
            return null;
        }

        /// <summary>
        /// Sends mail built from the model rather than a stored comment, using the same body layout
        /// as SendEmailNewComment. Recipients come from model.UserId (access type 3) or
        /// model.GroupId (2). Every failure, including a missing address, missing SMTP setting or
        /// send exception, returns Normal with a resource message; Success only after the send
        /// completes.
        /// </summary>
        public async Task<object> ResendEmail(NewCommentModel model, Dictionary<string, string> resources)
        {
            ILeafObject leaf = ObjectGeneratorService.Value.GetLeafInfo(model.LeafNodeKey);
            string email = string.Empty;
            string content = string.Empty;

            if (leaf != null)
            {
                content = string.Format(
                    resources["CommentBusiness.MainBodyFomat"],
                    leaf.Submission.Application.Name,
                    leaf.Submission.Name, leaf.Name);
            }
            content += model.Note;
            string subject = model.Subject;

            if (model.AccessType == 3)
            {
                email = velvoVoUser.GetUser(model.UserId, true).DataModel.Email;
            }
            else if (model.AccessType == 2)
            {
                UserGroup gr = velvoVoGroup.GetUserGroup(model.GroupId);
                foreach (IUser u in gr.GetRelations(true))
                {
                    if (u.DataModel.Email != null && u.DataModel.Email != string.Empty)
                    {
                        email += string.Format("{0};", u.DataModel.Email);
                    }
                }
                if (email != string.Empty)
                {
                    email = email.TrimEnd(";".ToCharArray()); ;
                }
            }
            if (email == null || email == string.Empty)
            {
                return await Task.FromResult((object)new { result = (int)CommentConstants.TrsCommentResult.Normal, message = resources["CommentBusiness.SendEmailError.EmailNotAvailable"] });
            }

            try
            {
                string host = ConfigurationManager.AppSettings["SMTPServer"];
                if (host != null)
                {
                    IUser sender = LoggedinUser;
                    string fromName = sender.DataModel.FirstName + " " + sender.DataModel.MiddleInitial + " " + sender.DataModel.LastName;
                    string fromEmail = !string.IsNullOrEmpty(SMTPSender) ? SMTPSender : sender.DataModel.Email;
                    if (fromEmail.Trim() == string.Empty)
                    {
                        return await Task.FromResult((object)new { result = (int)CommentConstants.TrsCommentResult.Normal, message = resources["CommentBusiness.SendEmailError.CurrentEmailInvalid"] });
                    }
                    MailAddress from = new MailAddress(fromEmail, fromName);

                    MailMessage mail = new MailMessage();
                    mail.From = from;
                    foreach (string mailto in email.Split(';'))
                    {
                        mail.To.Add(mailto);
                    }
                    mail.Subject = subject;
                    mail.BodyEncoding = Encoding.UTF8;
                    mail.IsBodyHtml = false;
                    mail.Body = content;

                    string[] hostsplit = host.Split(":".ToCharArray(), 2);
                    SmtpClient client = new SmtpClient(hostsplit[0]);
                    InitializeSMTPCredential(client);
                    if (hostsplit.Length > 1)
                    {
                        try
                        {
                            client.Port = Convert.ToInt32(hostsplit[1]);
                        }
                        catch (FormatException e)
                        {
                            log.Error(e);
                        }
                    }
                    client.Send(mail);
                    mail.Dispose();
                    client.Dispose();
                }
                else
                {
                    return await Task.FromResult((object)new { result = (int)CommentConstants.TrsCommentResult.Normal, message = resources["CommentBusiness.SendEmailError.Config"] });
                }
            }
            catch (Exception ex)
            {
                log.Error("ResendEmail throws exception", ex);
                return await Task.FromResult((object)new { result = (int)CommentConstants.TrsCommentResult.Normal, message = resources["CommentBusiness.SendEmailError.Config"] });
            }
            return await Task.FromResult((object)new { result = (int)CommentConstants.TrsCommentResult.Success, message = resources["CommentBusiness.ReSendEmailSuccess"] });
        }

        /// <summary>
        /// Collects the distinct users, or the distinct groups, assigned to comments of an
        /// application, as (name, ID) pairs in order of first appearance. Only the requested kind
        /// is placed in secHelper for Db2Object to resolve, and assignees with ID 0 or of the other
        /// kind are skipped.
        /// </summary>
        public async Task<ArrayList> GetUsersOrGroupsApplcation(long appId, bool isUser)
        {
            ArrayList elements = new ArrayList();

            IList<long> keys = new List<long>();
            string fullName = string.Empty;

            IComment comment = GetICommentService.Invoke();
            DataSet ds = comment.GetAllCommentsDataSet(LoggedinUser, true, appId);
            CommentCollection commentList = new CommentCollection();
            if (ds.Tables[0].Rows.Count > 0)
            {
                Hashtable secHelper = new Hashtable();
                if (isUser)
                {
                    IList<IUser> users = CreateTrsUser().GetUsers(false);
                    foreach (ISecurityObject so in users)
                    {
                        secHelper.Add(so.ID, so);
                    }
                }
                else
                {
                    ArrayList groups = VELVOVOGroup.GetUserGroups();
                    foreach (ISecurityObject so in groups)
                    {
                        secHelper.Add(so.ID, so);
                    }
                }

                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    IComment temp = comment.Db2Object(secHelper, dr);
                    if (temp != null && temp.AssignedUser != null)
                    {
                        if (isUser)
                        {
                            var user = temp.AssignedUser as IUser;
                            // The keys list suppresses repeats: a user assigned to three comments
                            // is listed once.
                            if (user != null && user.DataModel != null && user.ID != 0 && !keys.Any(key => key == temp.AssignedUser.ID))
                            {
                                fullName = $"{user.DataModel.FirstName} {user.DataModel.LastName}";
                                if (fullName.Length < 2)
                                {
                                    fullName = user.Name;
                                }

                                elements.Add(new DictionaryEntry(fullName, temp.AssignedUser.ID));
                                keys.Add(temp.AssignedUser.ID);
                            }
                        }
                        else
                        {
                            var group = temp.AssignedUser as UserGroup;
                            if (group != null && group.ID != 0 && !keys.Any(key => key == temp.AssignedUser.ID))
                            {
                                elements.Add(new DictionaryEntry(temp.AssignedUser.Name, temp.AssignedUser.ID));
                                keys.Add(temp.AssignedUser.ID);
                            }
                        }
                    }
                }
            }
            return await Task.FromResult(elements);
        }

        /// <summary>
        /// Adds credentials only when both SMTPUsername and SMTPPassword settings are present. The
        /// password setting is decrypted with TripleDES before use, and EnableSSL is applied only
        /// in that same case. Any failure is logged and swallowed, leaving the client with whatever
        /// was already set.
        /// </summary>
        public void InitializeSMTPCredential(SmtpClient client)
        {
            try
            {
                string username = ConfigurationManager.AppSettings["SMTPUsername"];
                if(string.IsNullOrEmpty(username))
                {
                    return;
                }
                string encryptedPassword = ConfigurationManager.AppSettings["SMTPPassword"];
                if (string.IsNullOrEmpty(encryptedPassword))
                {
                    return;
                }
                var smtpPassword = CryptographyProvider.InitializeFactories().ExecuteCreation(CryptographyAlgorithm.TripleDES, encryptedPassword, true).DecryptValue;
                client.Credentials = new System.Net.NetworkCredential(username, smtpPassword);
                bool enableSsl = false;
                // TryParse gives false for a missing or unparsable setting, so SSL stays off
                // unless the value reads as true.
                bool.TryParse(ConfigurationManager.AppSettings["EnableSSL"], out enableSsl);
                client.EnableSsl = enableSsl;
            }           
            catch (Exception ex)
            {
                if(log.IsErrorEnabled)
                {
                    log.Error("Failed when initialize SMTP client credential: " , ex);
                }
            }
        }
    }
}
