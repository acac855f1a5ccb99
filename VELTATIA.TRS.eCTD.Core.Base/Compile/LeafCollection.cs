using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using log4net;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using ILeaf = VELTATIA.TRS.eCTD.Core.Interface.Agents.ILeaf;

namespace VELTATIA.TRS.eCTD.Core.Base.Compile
{
    /// <summary>
    /// Applies the lifecycle of the leaves of several sequences, oldest first: new adds a leaf,
    /// append puts it after the leaf it modifies, replace takes that leaf's place, delete removes
    /// it. A leaf is found by the id its modified-file points at.
    /// </summary>
    public class LeafCollection
    {
        private static readonly ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly List<ILeaf> _leaves = new List<ILeaf>();
        private readonly List<ILeaf> _deletes = new List<ILeaf>();

        public virtual void New(ILeaf leaf)
        {
            _leaves.Add(leaf);
        }

        public virtual void Append(ILeaf leaf)
        {
            int index = IndexOfModified(leaf);
            if (index < 0) _leaves.Add(leaf);
            else _leaves.Insert(index + 1, leaf);
        }

        public virtual void Replace(ILeaf leaf)
        {
            int index = IndexOfModified(leaf);
            if (index < 0) _leaves.Add(leaf);
            else _leaves[index] = leaf;
        }

        public virtual void Delete(ILeaf leaf)
        {
            int index = IndexOfModified(leaf);
            if (index >= 0) _leaves.RemoveAt(index);
            _deletes.Add(leaf);
        }

        /// <summary>
        /// The leaves in lifecycle order; the delete leaves come last unless they are left out.
        /// </summary>
        public virtual ILeaf[] ToArray(bool withoutDeletes)
        {
            return withoutDeletes ? _leaves.ToArray() : _leaves.Concat(_deletes).ToArray();
        }

        protected virtual int IndexOfModified(ILeaf leaf)
        {
            string id;
            try
            {
                id = leaf.GetModifiedFileId(leaf.Submission?.Application);
            }
            catch (Exception ex)
            {
                Log.Warn($"The leaf modified by '{leaf.Id}' ({leaf.Operation}) could not be found.", ex);
                return -1;
            }
            if (string.IsNullOrEmpty(id)) return -1;
            return _leaves.FindIndex(l => string.Equals(l.Id, id, StringComparison.Ordinal));
        }
    }
}
