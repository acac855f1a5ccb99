/*
 * Wraps one stored comment record as a node in a reply tree and can copy that node, with all its
 * replies, onto another leaf. Replies are found lazily by scanning the flat array of source
 * records for entries whose ParentKey equals this record's ID; each is wrapped through the
 * injected AgentCommentObject factory with this node as parent. CopyTo inserts the new record
 * first and then recurses into the replies, passing the new record so its ID becomes their
 * ParentKey.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using System;
using System.Collections;
using System.Linq;
using Unity;
using IComment = VELTATIA.TRS.eCTD.Core.Interface.Agents.IComment;
using ILeaf = VELTATIA.TRS.eCTD.Core.Interface.Agents.ILeaf;

namespace VELTATIA.TRS.eCTD.Core.Base.Agents
{
    public class Comment : IComment
    {
        [Dependency()]
        public Func<global::VELTATIA.TRS.Common.Core.Interface.IComment> CreateCommentInstance { get; set; }

        [Dependency()]
        public Func<IComment, global::VELTATIA.TRS.Common.Core.Interface.IComment, global::VELTATIA.TRS.Common.Core.Interface.IComment[], IComment> AgentCommentObject { get; set; }

        protected readonly ILeaf _leaf = null;
        protected readonly IComment _parent = null;

        protected readonly global::VELTATIA.TRS.Common.Core.Interface.IComment _comment = null;
        protected readonly global::VELTATIA.TRS.Common.Core.Interface.IComment[] _sourceComments = null;

        protected readonly IConfigurationSettings _settings = null;
        protected IComment[] _childrens = null;

        /// <summary>
        /// Root constructor: the parent stays null, and Settings is read from the leaf here, so a
        /// null leaf fails immediately.
        /// </summary>
        public Comment(ILeaf leaf, global::VELTATIA.TRS.Common.Core.Interface.IComment comment, global::VELTATIA.TRS.Common.Core.Interface.IComment[] sourceComments)
        {
            this._leaf = leaf;
            this._comment = comment;
            this._sourceComments = sourceComments;
            this._settings = this._leaf.Settings;
        }

        /// <summary>
        /// Child constructor: parent.Leaf is evaluated before the body runs, so parent must not be
        /// null.
        /// </summary>
        public Comment(IComment parent, global::VELTATIA.TRS.Common.Core.Interface.IComment comment, global::VELTATIA.TRS.Common.Core.Interface.IComment[] sourceComments) : this(parent.Leaf, comment, sourceComments)
        {
            this._parent = parent;
        }

        public virtual global::VELTATIA.TRS.Common.Core.Interface.IComment Handle
        {
            get { return this._comment; }
        }

        /// <summary>
        /// Built once and cached, so later changes to the source array are not seen. Example:
        /// records 1 (ParentKey 0), 2 (ParentKey 1) and 3 (ParentKey 1) give node 1 the children 2
        /// and 3, and give node 2 none. Every node scans the whole array.
        /// </summary>
        protected IComment[] Childrens
        {
            get
            {
                if (this._childrens == null)
                {
                    int l = this._sourceComments.Count();
                    ArrayList list = new ArrayList(l);

                    for (int i = 0; i < l; i++)
                    {
                        // Only direct replies match here; deeper replies are found when each
                        // child's own Childrens is read.
                        if (this._sourceComments[i].ParentKey == this.Handle.ID)
                            list.Add(AgentCommentObject(this, this._sourceComments[i], this._sourceComments));
                    }
                    this._childrens = list.ToArray(typeof(IComment)) as IComment[];
                }

                return this._childrens;
            }
        }

        public ILeaf Leaf => _leaf;

        public virtual void CopyTo(ILeafObject leaf, global::VELTATIA.TRS.Common.Core.Interface.IComment parent)
        {
            // All content fields are copied except the ID. LeafNodeKey points at the target leaf,
            // and ParentKey is 0 when no parent record is given.
            var comment = CreateCommentInstance();
            comment.Author = this.Handle.Author;
            comment.AssignedUser = this.Handle.AssignedUser;
            comment.LeafNodeKey = leaf.ID;
            comment.ParentKey = parent == null ? 0 : parent.ID;
            comment.Subject = this.Handle.Subject;
            comment.Note = this.Handle.Note;
            comment.AttachedFile = this.Handle.AttachedFile;
            comment.Status = this.Handle.Status;
            comment.Type = this.Handle.Type;
            comment.CreationDate = this.Handle.CreationDate;
            comment.UpdatedDate = this.Handle.UpdatedDate;
            comment.AccessType = this.Handle.AccessType;
            // The insert must come before the loop, because each child's copy reads this new
            // record's ID as its ParentKey.
            comment.InsertDb();

            int count = this.Childrens.Count();
            for (int i = 0; i < count; i++)
            {
                // A failure in one reply subtree is logged with that reply's source ID and the
                // loop moves on, so only that subtree is skipped. A failure in this node's own
                // insert is not caught here and reaches the caller.
                try
                {
                    this.Childrens[i].CopyTo(leaf, comment);
                }
                catch (Exception ex)
                {
                    var msg = "Error.Clone.Comment.Failed.1";
                    var args = new object[] { this.Childrens[i].Handle.ID };

                    this._settings.Logger.CloneError(this._leaf.Handle, ex, msg, args);
                }
            }
        }
    }
}
