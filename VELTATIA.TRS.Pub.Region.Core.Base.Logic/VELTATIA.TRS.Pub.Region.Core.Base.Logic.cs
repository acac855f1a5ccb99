/*
 * Holds an ordered, nestable collection of logical tree nodes, plus a string comparer, a log
 * message holder and a metadata variable type. Every node that is added, inserted or assigned is
 * told which collection now holds it. Contains, Map, Filter and Flatten start at level zero and go
 * one level deeper for each Children collection. ShouldRunDelegate decides for each level whether
 * the caller's delegate runs. Walks that change the list first collect the affected nodes and
 * change the list only after enumeration ends. Reflection copies names, values, tags and child
 * lists between nodes and arbitrary list item types in both directions.
 */
namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic {
    using VELTATIA.TRS.Common.Core.Interface;
    using VELTATIA.TRS.Common.Data.Interface.Enums;
    using VELTATIA.TRS.Common.Data.Logic;
    using VELTATIA.TRS.Common.Utility.Helper;
    using VELTATIA.TRS.Pub.Region.Core.Base.Interface.Enums;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Reflection;
    using Activator = System.Activator;
    using System.Runtime.CompilerServices;
    using VELTATIA.TRS.Common.Region.Core.Base.Interface;
    using VELTATIA.TRS.Common.Region.Core.Base.Logic;
    using VELTATIA.TRS.Pub.Region.Core.Base.Interface;

    /// <summary>
    /// Items are expected to be LogicalTreeNode instances, because the indexer, OnClear and several
    /// loops cast each item to that class.
    /// </summary>
    public class LogicalTreeNodeCollection : CollectionBase, ICloneable
    {
        public LogicalTreeNodeCollection()
        {
        }


        /// <summary>
        /// Records the node whose Children this collection is. The public constructor leaves
        /// BelongsTo null, and so do the results of FromList, GetWithName and Clone.
        /// </summary>
        internal LogicalTreeNodeCollection(ILogicalTreeNode belongsTo)
        {
            this._belongsTo = belongsTo;
        }



        /// <summary>
        /// Runs before CollectionBase empties the list, so each node's parent link is cleared while
        /// the nodes can still be enumerated. Reverse and Flatten clear InnerList directly and so
        /// skip this hook.
        /// </summary>
        protected override void OnClear()
        {
            foreach (LogicalTreeNode node in this)
            {
                node.SetParentCollection(null);
            }
        }

        /// <summary>
        /// The parent link is set before the item is stored, and this method does not take the node
        /// out of any other collection.
        /// </summary>
        public int Add(ILogicalTreeNode value)
        {
            value.SetParentCollection(this);
            return this.List.Add(value);
        }

        public int IndexOf(ILogicalTreeNode value)
        {
            return this.List.IndexOf(value);
        }

        public ILogicalTreeNode GetFirst()
        {
            if (this.Count > 0)
            {
                return this[0];
            }

            return null;
        }

        public ILogicalTreeNode GetLast()
        {
            if (this.Count > 0)
            {
                return this[this.Count - 1];
            }

            return null;
        }

        /// <summary>
        /// Returns null both for the first node and for a node not in this collection, since
        /// IndexOf gives -1 for the latter.
        /// </summary>
        public ILogicalTreeNode GetPrevious(ILogicalTreeNode node)
        {
            if (this.IndexOf(node) > 0)
            {
                return this[this.IndexOf(node) - 1];
            }

            return null;
        }

        /// <summary>
        /// Returns null for the last node and for a node that is absent, which IndexOf reports as
        /// -1.
        /// </summary>
        public ILogicalTreeNode GetNext(ILogicalTreeNode node)
        {
            if (this.IndexOf(node) >= 0 && this.IndexOf(node) < this.Count - 1)
            {
                return this[this.IndexOf(node) + 1];
            }

            return null;
        }

        /// <summary>
        /// Matches are stored through InnerList, which bypasses Add, so the returned nodes keep
        /// this collection as their parent. When ignoreCase is false, "abc" does not match "ABC".
        /// </summary>
        public CollectionBase GetWithName(string name, bool ignoreCase)
        {
            LogicalTreeNodeCollection nodes = new LogicalTreeNodeCollection();

            foreach (LogicalTreeNode node in this)
            {
                if (string.Compare(name, node.Name, ignoreCase) == 0)
                {
                    nodes.InnerList.Add(node);
                }
            }

            return nodes;
        }

        public void Insert(int index, ILogicalTreeNode value)
        {
            value.SetParentCollection(this);
            this.List.Insert(index, value);
        }

        /// <summary>
        /// A LogicalTreeNodeCollection argument is reversed first, then each item is inserted at
        /// the same index, which restores the original order. For [A,B,C] at index 1 of [X,Y], the
        /// result is [X,A,B,C,Y]. The argument itself is left reversed and still holds the nodes. A
        /// CollectionBase of another type is not reversed, so its items land in reverse order.
        /// </summary>
        public void Insert(int index, CollectionBase value)
        {
            if (value is LogicalTreeNodeCollection)
            {
                ((LogicalTreeNodeCollection)value).Reverse();
            }

            foreach (LogicalTreeNode node in value)
            {
                node.SetParentCollection(this);
                this.List.Insert(index, node);
            }
        }

        /// <summary>
        /// Rebuilds the list back to front. InnerList.Clear avoids OnClear, so no parent link is
        /// reset, and Add then sets each parent to this collection again. For [A,B,C] the result is
        /// [C,B,A].
        /// </summary>
        public void Reverse()
        {
            ILogicalTreeNode[] nodeArray = this.ToArray();
            this.InnerList.Clear();
            for (int i = nodeArray.Length - 1; i >= 0; i--)
            {
                this.Add(nodeArray[i]);
            }
        }

        /// <summary>
        /// Builds a new array of the direct members, so changing the array does not change the
        /// collection.
        /// </summary>
        public ILogicalTreeNode[] ToArray()
        {
            ILogicalTreeNode[] nodes;
            ILogicalTreeNode[] node = new LogicalTreeNode[this.Count];
            nodes = node;
            for (int i = 0; i < this.Count; i++)
            {
                nodes[i] = this[i];
            }

            return nodes;
        }

        /// <summary>
        /// The parent link is cleared before the removal. If value is not in the list, List.Remove
        /// then throws ArgumentException with the link already cleared.
        /// </summary>
        public void Remove(ILogicalTreeNode value)
        {
            value.SetParentCollection(null);
            this.List.Remove(value);
        }

        public bool Contains(ILogicalTreeNode value)
        {
            return this.List.Contains(value);
        }

        /// <summary>
        /// Starts the search at level 0.
        /// </summary>
        public bool Contains(DlgLogicalTreeContains c, Hashtable parameters, LogicalTreeApplication containsType,
                             ArrayList specificLevels)
        {
            return this.Contains(c, parameters, containsType, specificLevels, 0);
        }

        /// <summary>
        /// Searches depth-first and returns true at the first node for which c returns true. Child
        /// collections are searched only from nodes whose level passed ShouldRunDelegate, so an
        /// unlisted level hides every level below it. With SpecificLevels {0,2}, level 1 is skipped
        /// and level 2 is therefore never reached. A Children object that is not a
        /// LogicalTreeNodeCollection is not searched.
        /// </summary>
        public bool Contains(DlgLogicalTreeContains c, Hashtable parameters, LogicalTreeApplication containsType,
                             ArrayList specificLevels, long level)
        {
            if (this.Count == 0)
            {
                return false;
            }

            // Computed once, because every node in one collection sits at the same level.
            bool shouldRunDelegate = ShouldRunDelegate(containsType, specificLevels, level);
            foreach (ILogicalTreeNode node in this)
            {
                if (shouldRunDelegate)
                {
                    bool result = c(node, parameters);
                    if (result)
                    {
                        return true;
                    }

                    if (node.Children != null && containsType != LogicalTreeApplication.CurrentLevelOnly)
                    {
                        if (node.Children is LogicalTreeNodeCollection)
                        {
                            result = ((LogicalTreeNodeCollection)node.Children).Contains(c,
                                                                                          parameters,
                                                                                          containsType,
                                                                                          specificLevels,
                                                                                          level + 1);
                        }

                        if (result)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Sorts in place by ordinal comparison of each node's ToString text. The sort goes through
        /// InnerList, so no CollectionBase hooks run and parent links stay as they are.
        /// </summary>
        public void Sort()
        {
            LogicalTreeNodeComparer comparer = new LogicalTreeNodeComparer();
            this.InnerList.Sort(comparer);
        }

        /// <summary>
        /// Follows the NextNode chain from the first node until it returns null, so what is
        /// included depends on NextNode rather than on the direct members.
        /// </summary>
        public ArrayList FlattenCollectionToArrayList()
        {
            ArrayList flattenedArray = new ArrayList();

            if (this.Count == 0)
            {
                return flattenedArray;
            }

            for (ILogicalTreeNode node = this[0]; node != null; node = node.NextNode)
            {
                flattenedArray.Add(node);
            }

            return flattenedArray;
        }

        /// <summary>
        /// With recurse, every level merges upward. A{B{C}} becomes [A,B,C], because B absorbs C
        /// before A absorbs B. Without recurse, only level 0 moves, so A{B{C}} becomes [A,B] and B
        /// still holds C.
        /// </summary>
        public void Flatten(bool recurse)
        {
            if (recurse)
            {
                this.Flatten(null, null, LogicalTreeApplication.AllLevels, null);
            }
            else
            {
                this.Flatten(null, null, LogicalTreeApplication.CurrentLevelOnly, null);
            }
        }

        public void Flatten(DlgLogicalTreeFlatten d, Hashtable parameters, LogicalTreeApplication mapType,
                            ArrayList specificLevels)
        {
            this.Flatten(d, parameters, mapType, specificLevels, 0);
        }

        /// <summary>
        /// An empty collection yields an empty string array. Both branches return a string[] typed
        /// as object[]. With recurse the names come from the NextNode chain, otherwise only from
        /// the direct members in order.
        /// </summary>
        public object[] GetNamesArray(bool recurse)
        {
            ArrayList tList;
            object[] nodeValueArray;
            if (this.Count == 0)
            {
                nodeValueArray = new string[0];
                return nodeValueArray;
            }

            tList = new ArrayList();

            if (recurse)
            {
                for (ILogicalTreeNode node = this[0]; node != null; node = node.NextNode)
                {
                    tList.Add(node.Name);
                }
            }
            else
            {
                foreach (ILogicalTreeNode node in this)
                {
                    tList.Add(node.Name);
                }
            }

            nodeValueArray = tList.ToArray(typeof(string)) as string[];

            return nodeValueArray;
        }

        /// <summary>
        /// ArrayList.ToArray(type) throws InvalidCastException when a value cannot be stored in an
        /// array of that type. For a value type such as typeof(int), the resulting int[] is not an
        /// object[], so the as cast returns null.
        /// </summary>
        public object[] GetValuesArray(bool recurse, Type type)
        {
            if (this.Count == 0)
            {
                return new object[0];
            }

            ArrayList tList = new ArrayList();

            if (recurse)
            {
                for (ILogicalTreeNode node = this[0]; node != null; node = node.NextNode)
                {
                    tList.Add(node.Value);
                }
            }
            else
            {
                foreach (ILogicalTreeNode node in this)
                {
                    tList.Add(node.Value);
                }
            }

            return tList.ToArray(type) as object[];
        }

        /// <summary>
        /// Same traversal and array rules as GetValuesArray, applied to each node's Tag.
        /// </summary>
        public object[] GetTagsArray(bool recurse, Type type)
        {
            if (this.Count == 0)
            {
                return new object[0];
            }

            ArrayList tList = new ArrayList();

            if (recurse)
            {
                for (ILogicalTreeNode node = this[0]; node != null; node = node.NextNode)
                {
                    tList.Add(node.Tag);
                }
            }
            else
            {
                foreach (ILogicalTreeNode node in this)
                {
                    tList.Add(node.Tag);
                }
            }

            return tList.ToArray(type) as object[];
        }


        /// <summary>
        /// Name, value and tag members are resolved to setters, and listMember to a getter. An
        /// empty member name resolves to null and is skipped. listType must implement IList, and
        /// both types need a public parameterless constructor for Activator.CreateInstance. Only
        /// direct members are walked here; deeper levels are reached by recursing through Children.
        /// </summary>
        public object CloneToList(Type listType, Type listMemberType, string nameMember, string valueMember, string tagMember, string listMember)
        {
            MethodInfo nameMemberMethod = this.GetMethodFromName(listMemberType, nameMember, true);
            MethodInfo valueMemberMethod = this.GetMethodFromName(listMemberType, valueMember, true);
            MethodInfo tagMemberMethod = this.GetMethodFromName(listMemberType, tagMember, true);
            MethodInfo listMemberMethod = this.GetMethodFromName(listMemberType, listMember, false);

            object l = Activator.CreateInstance(listType);

            foreach (LogicalTreeNode node in this)
            {
                object c = Activator.CreateInstance(listMemberType);
                if (nameMemberMethod != null) nameMemberMethod.Invoke(c, new object[] { node.Name });
                if (valueMemberMethod != null) valueMemberMethod.Invoke(c, new object[] { node.Value });
                if (tagMemberMethod != null) tagMemberMethod.Invoke(c, new object[] { node.Tag });
                if (listMemberMethod != null && node.Children != null)
                {
                    // The children are converted into a fresh listType instance by the same
                    // method. They are then copied one by one into the list that listMember's
                    // getter returns, so that getter must return a non-null IList once
                    // listMemberType is constructed.
                    IList childList = (IList)((node.Children) as LogicalTreeNodeCollection).CloneToList(listType, listMemberType, nameMember, valueMember, tagMember, listMember);
                    IList refList = (IList)listMemberMethod.Invoke(c, new object[0]);
                    foreach (object o in childList)
                    {
                        refList.Add(o);
                    }
                }
                ((l) as IList).Add(c);
            }

            return l;
        }

        /// <summary>
        /// A null or empty list adds nothing. Members are looked up on the runtime type of the
        /// first item and invoked on every item, so all items are expected to share that type. Each
        /// name, value, tag and list member is read through a getter or a parameterless method.
        /// </summary>
        public void PopulateFromList(IList list, string nameMember, string valueMember, string tagMember, string listMember)
        {
            if ((list == null) || (list.Count==0)) return;

            Type listType = list[0].GetType();
            MethodInfo nameMemberMethod = this.GetMethodFromName(listType, nameMember, false);
            MethodInfo valueMemberMethod = this.GetMethodFromName(listType, valueMember, false);
            MethodInfo tagMemberMethod = this.GetMethodFromName(listType, tagMember, false);
            MethodInfo listMemberMethod = this.GetMethodFromName(listType, listMember, false);
            
            foreach (object o in list)
            {
                LogicalTreeNode t = new LogicalTreeNode();
                // ToString is called on the result, so a null name throws NullReferenceException.
                if (nameMemberMethod != null) t.Name = nameMemberMethod.Invoke(o, new object[0]).ToString();
                if (valueMemberMethod != null) t.Value = valueMemberMethod.Invoke(o, new object[0]);
                if (tagMemberMethod != null) t.Tag = tagMemberMethod.Invoke(o, new object[0]);
                if (listMemberMethod != null)
                {
                    // Children are filled only when the new node already has a
                    // LogicalTreeNodeCollection as Children. A null or empty child list returns at
                    // once. The node is added to this collection after its children are built.
                    if (t.Children is LogicalTreeNodeCollection) ((LogicalTreeNodeCollection)t.Children).PopulateFromList((IList)listMemberMethod.Invoke(o, new object[0]), nameMember, valueMember, tagMember, listMember);
                }
                this.Add(t);
            }
        }

        /// <summary>
        /// Returns a new collection with no BelongsTo node, filled by PopulateFromList.
        /// </summary>
        public CollectionBase FromList(IList c, string nameMember, string valueMember, string tagMember, string listMember)
        {
            LogicalTreeNodeCollection treeNodes = new LogicalTreeNodeCollection();
            treeNodes.PopulateFromList(c, nameMember, valueMember, tagMember, listMember);

            return treeNodes;
        }

        /// <summary>
        /// Each direct node copies itself into the new collection through CloneToCollection, and
        /// the copy has no BelongsTo node.
        /// </summary>
        public object Clone()
        {
            LogicalTreeNodeCollection clonedCollection = new LogicalTreeNodeCollection();

            foreach (LogicalTreeNode node in this)
            {
                node.CloneToCollection(clonedCollection);
            }

            return clonedCollection;
        }

        /// <summary>
        /// The delegate picks which nodes hand their children up into this list. A null delegate
        /// selects every node on a selected level.
        /// </summary>
        private void Flatten(DlgLogicalTreeFlatten d, Hashtable parameters, LogicalTreeApplication mapType,
                             ArrayList specificLevels, long level)
        {
            if (this.Count == 0)
            {
                return;
            }

            bool runDelegate = ShouldRunDelegate(mapType, specificLevels, level);
            // Nodes are only collected during the loop, because changing a CollectionBase while
            // enumerating it makes the enumerator throw.
            ArrayList movedNodes = new ArrayList();
            foreach (ILogicalTreeNode node in this)
            {
                // Children are flattened first, whatever runDelegate says, so deeper levels are
                // done before this one. This is why the whole subtree can collapse in one call.
                if (node.Children != null)
                {
                    if (node.Children is LogicalTreeNodeCollection)
                    {
                        ((LogicalTreeNodeCollection)node.Children).Flatten(d,
                                                                           parameters,
                                                                           mapType,
                                                                           specificLevels,
                                                                           level + 1);
                    }
                }

                if (runDelegate && (d == null || d(node, parameters)))
                {
                    movedNodes.Add(node);
                }
            }

            foreach (ILogicalTreeNode node in movedNodes)
            {
                // Insert places the child nodes right after their former parent, in their original
                // order, and makes this collection their parent. Clearing the child InnerList then
                // leaves the former parent with no children.
                this.Insert(this.IndexOf(node) + 1, (node.Children as LogicalTreeNodeCollection));
                if (node.Children is LogicalTreeNodeCollection) ((LogicalTreeNodeCollection)node.Children).InnerList.Clear();
            }
        }

        /// <summary>
        /// AllLevels always runs the delegate, and CurrentLevelOnly runs it only at level 0. For
        /// SpecificLevels, the long level is boxed and compared with ArrayList.Contains, so the
        /// list must hold long values; a boxed int 1 never equals a boxed long 1. specificLevels
        /// must be non-null for that case.
        /// </summary>
        private bool ShouldRunDelegate(LogicalTreeApplication type, ArrayList specificLevels, long level)
        {
            switch (type)
            {
                case LogicalTreeApplication.AllLevels:
                    return true;
                case LogicalTreeApplication.CurrentLevelOnly:
                    return level == 0;
                case LogicalTreeApplication.SpecificLevels:
                    return specificLevels.Contains(level);
                default:
                    // Any value outside the three handled members throws.
                    throw new Exception("Unknown map type!");
            }
        }

        public void Map(DlgLogicalTreeMap d, Hashtable parameters, LogicalTreeApplication mapType,
                        ArrayList specificLevels)
        {
            this.Map(d, parameters, mapType, specificLevels, 0);
        }

        /// <summary>
        /// Visits each node before its children. Unlike Contains and Filter, descent does not
        /// depend on whether this level ran the delegate, so with SpecificLevels {2} the delegate
        /// still reaches level 2. CurrentLevelOnly stops descent entirely.
        /// </summary>
        private void Map(DlgLogicalTreeMap d, Hashtable parameters, LogicalTreeApplication mapType,
                         ArrayList specificLevels, long level)
        {
            bool shouldRunDelegate = ShouldRunDelegate(mapType, specificLevels, level);
            foreach (ILogicalTreeNode node in this)
            {
                if (shouldRunDelegate)
                {
                    d(node, parameters);
                }

                if (node.Children != null && mapType != LogicalTreeApplication.CurrentLevelOnly)
                {
                    (node.Children as LogicalTreeNodeCollection).Map(d, parameters, mapType, specificLevels, level + 1);
                }
            }
        }

        public void Filter(DlgLogicalTreeFilter f, bool include, bool flattenChildrenIfParentExcluded,
                           Hashtable parameters, LogicalTreeApplication filterType, ArrayList specificLevels)
        {
            this.Filter(f, include, flattenChildrenIfParentExcluded, parameters, filterType, specificLevels, 0);
        }

        /// <summary>
        /// A node is dropped when f's answer differs from include. With include true, nodes for
        /// which f returns false go; with include false, nodes for which f returns true go.
        /// Children are filtered only from levels where f ran, and before their parent is removed.
        /// </summary>
        private void Filter(DlgLogicalTreeFilter f, bool include, bool flattenChildrenIfParentExcluded,
                            Hashtable parameters, LogicalTreeApplication filterType, ArrayList specificLevels,
                            long level)
        {
            bool shouldRunDelegate = this.ShouldRunDelegate(filterType, specificLevels, level);
            ArrayList removedNodes = new ArrayList();
            foreach (ILogicalTreeNode node in this)
            {
                if (shouldRunDelegate)
                {
                    bool result = f(node, include, parameters);
                    if (result != include)
                    {
                        removedNodes.Add(node);
                    }

                    if (node.Children != null && filterType != LogicalTreeApplication.CurrentLevelOnly)
                    {
                        (node.Children as LogicalTreeNodeCollection).Filter(f,
                                                                            include,
                                                                            flattenChildrenIfParentExcluded,
                                                                            parameters,
                                                                            filterType,
                                                                            specificLevels,
                                                                            level + 1);
                    }
                }
            }

            foreach (ILogicalTreeNode node in removedNodes)
            {
                // Children are inserted at the excluded node's index, ahead of it, so after Remove
                // they take its place in order. For example, [A,X{P,Q},B] becomes [A,P,Q,B].
                if (flattenChildrenIfParentExcluded) this.Insert(this.IndexOf(node), node.Children as LogicalTreeNodeCollection);
                this.Remove(node);
            }
        }

        /// <summary>
        /// Resolves a member name for reflection copying. A null or empty name returns null, and
        /// callers treat that as "skip this member".
        /// </summary>
        private MethodInfo GetMethodFromName(Type type, string methodName, bool getSetter)
        {
            if (StringHelper.IsNullOrEmpty(methodName, false))
            {
                return null;
            }

            // Takes the first public member with that name. A name with no match throws
            // IndexOutOfRangeException, and for an overloaded method only one overload is used.
            MemberInfo mem = type.GetMember(methodName)[0];

            if (mem is PropertyInfo)
            {
                // GetSetMethod and GetGetMethod return public accessors only. When none exists the
                // result is null, and callers skip the member.
                if (getSetter)
                    return (mem as PropertyInfo).GetSetMethod();
                return (mem as PropertyInfo).GetGetMethod();
            }

            // A plain method is returned as it is, whatever getSetter says. Fields, events and
            // other member kinds give null.
            if (mem is MethodInfo)
                return (mem as MethodInfo);

            return null;
        }

        internal void SetBelongsToNode(ILogicalTreeNode node)
        {
            _belongsTo = node;
        }

        public ILogicalTreeNode BelongsTo { get { return _belongsTo; } }
        private ILogicalTreeNode _belongsTo = null;

        /// <summary>
        /// The getter casts to LogicalTreeNode, so an item of another class throws
        /// InvalidCastException. The setter points the new node at this collection before replacing
        /// the item at that index.
        /// </summary>
        public ILogicalTreeNode this[int index]
        {
            get
            {
                return (LogicalTreeNode)this.List[index];
            }

            set
            {
                value.SetParentCollection(this);
                this.List[index] = value;
            }
        }

        /// <summary>
        /// Counts the nodes on the NextNode chain from the first node, so it matches the length of
        /// FlattenCollectionToArrayList rather than Count.
        /// </summary>
        public long TotalCount
        {
            get
            {
                if (this.Count == 0)
                    return 0;

                ILogicalTreeNode node = this[0];
                long nbr = 0;
                while (node != null)
                {
                    nbr++;
                    node = node.NextNode;
                }

                return nbr;
            }
        }
    }

    /// <summary>
    /// Orders items by ordinal comparison of their ToString text, which is case-sensitive, so "B"
    /// sorts before "a". A null item throws.
    /// </summary>
    public class LogicalTreeNodeComparer : IComparer
    {
        #region IComparer Members

        public int Compare(object x, object y)
        {
            return string.CompareOrdinal(x.ToString(),y.ToString());
        }

        #endregion

    }

    /// <summary>
    /// Pairs a message text with its severity, and both properties stay settable after
    /// construction.
    /// </summary>
    public class LogMessage : ILogMessage
    {
        public LogMessage(string message, MessageSeverity severity)
        {
            this.Message = message;
            this.Severity = severity;
        }

        public string Message { get; set; }

        public MessageSeverity Severity { get; set; }
    }

    /// <summary>
    /// Adds no members to the common-namespace MetadataVariable it derives from; its only
    /// constructor calls the base parameterless one.
    /// </summary>
    public class MetadataVariable : VELTATIA.TRS.Common.Region.Core.Base.Logic.MetadataVariable

    {
        #region Constructor(s)
        public MetadataVariable() : base()
        {
       }
        #endregion
    }
}
