/*
 * Holds content items grouped into lists under string keys and finds leaves among them by id, node
 * key, path, checksum, href, modified-file id, operation or module. Every finder walks the lists
 * in the dictionary's enumeration order and tests each Leaf through its computed properties, so a
 * lookup scans the contents and the first hit wins. Finders that return one leaf give null when
 * nothing matches, and those that return lists give an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using VELTATIA.TRS.Viewer.Utilities;

namespace VELTATIA.TRS.Viewer.Ectd.Entity
{
    /// <summary>
    /// The known types let the data contract serializer handle these IContent implementations
    /// inside the lists, and IsReference keeps an item shared by several lists as one object.
    /// </summary>
    [CollectionDataContract(Name = "NodeContentDictionary", ItemName = "ContentKey", ValueName = "ContentList", IsReference = true), KnownType(typeof(MetadataFolder)), KnownType(typeof(ExtensionFolder)), KnownType(typeof(Leaf)), KnownType(typeof(ELNEREN)), KnownType(typeof(ElnerenDocContent)), KnownType(typeof(PlaceHolderFolder))]
    public class NodeContentDictionary : Dictionary<string, List<IContent>>
    {
        [DataMember]
        public new List<IContent> this[string key]
        {
            get
            {
                // A missing key yields a fresh empty list that is not stored, so adding to it
                // changes nothing here; use Add to create an entry.
                return ContainsKey(key) ? base[key] : new List<IContent>();
            }
            set { base[key] = value; }
        }

        public void Add(string key, List<IContent> contents)
        {
            // A duplicate key does not throw: its items are appended to the existing list. For a
            // new key the caller's own list is stored, so later changes to that list show up here.
            if (ContainsKey(key))
            {
                base[key].AddRange(contents);
            }
            else
            {
                base.Add(key, contents);
            }
        }

        /// <summary>
        /// Use leaf id to find leaf handle
        /// </summary>
        /// <param name="leafId"></param>
        /// <param name="treeParentFullPath">will use it as a filter condition if exist </param>
        /// <returns>return leaf handle or null</returns>
        public Leaf GetLeafContent(String leafId, String treeParentFullPath = "")
        {
            IContent leafHandle = null;
            foreach (var nodeList in Values)
            {
                // Ids match ignoring case, or TrsLeafNodeId as decimal text matches exactly; the
                // optional filter keeps only leaves whose TreeParentFullPath contains the given
                // text, case-sensitively.
                if (string.IsNullOrEmpty(treeParentFullPath))
                    leafHandle = nodeList.FirstOrDefault(content => content is Leaf && (((Leaf)content).LeafId.Equals(leafId, StringComparison.InvariantCultureIgnoreCase) || ((Leaf)content).TrsLeafNodeId.ToString().Equals(leafId)));
                else
                    leafHandle = nodeList.FirstOrDefault(content => content is Leaf && (((Leaf)content).LeafId.Equals(leafId, StringComparison.InvariantCultureIgnoreCase) || ((Leaf)content).TrsLeafNodeId.ToString().Equals(leafId)) && ((Leaf)content).TreeParentFullPath.Contains(treeParentFullPath));

                if (leafHandle != null)
                {
                    break;
                }
            }

            return leafHandle as Leaf;
        }

        public List<Leaf> GetLeafsContent(String leafId, String xhref = "")
        {
            List<IContent> leafHandle = null;
            foreach (var nodeList in Values)
            {
                // Returns every match from the first list that has any, not matches from all
                // lists; the href filter turns slashes into backslashes on both sides, so
                // "m2/a.pdf" finds "m2\a.pdf".
                if (!String.IsNullOrEmpty(xhref))
                    leafHandle = nodeList.Where(content => content is Leaf && (((Leaf)content).LeafId.Equals(leafId, StringComparison.InvariantCultureIgnoreCase) || ((Leaf)content).TrsLeafNodeId.ToString().Equals(leafId)) && ((Leaf)content).XlinkHref.Replace("/", "\\").Contains(xhref.Replace("/", "\\"))).ToList();
                else
                    leafHandle = nodeList.Where(content => content is Leaf && (((Leaf)content).LeafId.Equals(leafId, StringComparison.InvariantCultureIgnoreCase) || ((Leaf)content).TrsLeafNodeId.ToString().Equals(leafId))).ToList();

                if (leafHandle.Count > 0)
                {
                    break;
                }
            }

             // leafHandle is null only when there are no lists, and Cast cannot fail because the
             // filters admit only Leaf items.
             return (leafHandle ?? new List<IContent>()).Cast<Leaf>().ToList();
        }

        public Leaf GetLeafContentByleafNodeKey(long leafNodeKey)
        {
            IContent leafHandle = null;
            foreach (var nodeList in Values)
            {
                leafHandle = nodeList.FirstOrDefault(content => content is Leaf && (((Leaf)content).TrsLeafNodeId == leafNodeKey));
                if (leafHandle != null)
                {
                    break;
                }
            }

            return leafHandle as Leaf;
        }

        public Leaf GetLeafContentByLeafPath(String leafPath)
        {
            IContent leafHandle = null;
            foreach (var nodeList in Values)
            {
                // A case-insensitive substring test against FileVdPath, so a short path can match
                // the first of several leaves.
                leafHandle = nodeList.FirstOrDefault(content => content is Leaf && ((Leaf)content).FileVdPath.ToLower().Contains(leafPath.ToLower()));
                if (leafHandle != null)
                {
                    break;
                }
            }

            return leafHandle as Leaf;
        }

        public Leaf GetLeafContentByChecksum(String checkSum)
        {
            IContent leafHandle = null;
            foreach (var nodeList in Values)
            {
                // Checksums are compared exactly, case included.
                leafHandle = nodeList.FirstOrDefault(content => content is Leaf && (((Leaf)content).Checksum.Equals(checkSum)));
                if (leafHandle != null)
                {
                    break;
                }
            }

            return leafHandle as Leaf;
        }

        public Leaf GetLeafContentByLeafUncPath(string path)
        {
            IContent leafHandle = null;
            foreach (var nodeList in Values)
            {
                //check whether contains any xhref or initial id
                leafHandle = nodeList.FirstOrDefault(content =>
                    content is Leaf && (path.ToLower().Replace("\\", "/").Contains(((Leaf)content).XlinkHref.ToLower()) ||
                    ((Leaf)content).EctdAttributes.ContainsKey("initial-id") && !string.IsNullOrEmpty(((Leaf)content).EctdAttributes["initial-id"]) && path.ToLower().Contains(((Leaf)content).EctdAttributes["initial-id"]?.ToLower())
                ));
                if (leafHandle != null)
                {
                    break;
                }
            }

            return leafHandle as Leaf;
        }

        /// <summary>
        /// Use modify-file to find leaf handle
        /// </summary>
        /// <param name="modifiedLeafId"></param>
        /// <returns></returns>
        public Leaf GetModifyingLeafContent(string modifiedLeafId)
        {
            IContent leafHandle = null;

            // An empty id returns null at once, because every leaf without a modified-file
            // attribute has an empty ModifiedLeafId and would otherwise match.
            if (!String.IsNullOrEmpty(modifiedLeafId))
            {
                foreach (var nodeList in Values)
                {
                    leafHandle = nodeList.FirstOrDefault(content => content is Leaf && (((Leaf)content).ModifiedLeafId.Equals(modifiedLeafId, StringComparison.InvariantCultureIgnoreCase)));
                    if (leafHandle != null)
                    {
                        break;
                    }
                }
            }

            return leafHandle as Leaf;
        }

        /// <summary>
        /// Get given operation and path leaves. 
        /// </summary>
        /// <param name="operation">operation</param>
        /// <param name="path">only keys containing this path are searched.</param>
        /// <returns></returns>
        public List<IContent> GetLeavesByOperationAndPath(String operation, string path)
        {
            var matchedContents = new List<IContent>();
            List<IContent> leafHandle = null;

            foreach (var contentKey in this.Keys)
            {
                // Keys are tested with a case-sensitive substring match, and matches are gathered
                // from every such key, unlike the finders that stop at the first list with a hit.
                if (contentKey.Contains(path))
                {
                    var nodeList = this[contentKey];
                    leafHandle = nodeList.Where(content => content is Leaf && (((Leaf)content).Operation.Equals(operation, StringComparison.InvariantCultureIgnoreCase))).ToList();
                    if (leafHandle.Count > 0)
                    {
                        matchedContents.AddRange(leafHandle);
                    }
                }
            }

            return matchedContents;
        }

        /// <summary>
        /// Get given operation leaves. 
        /// </summary>
        /// <param name="operation">operation</param>
        /// <returns></returns>
        public List<IContent> GetLeavesByOperation(String operation)
        {
            var matchedContents = new List<IContent>();
            List<IContent> leafHandle = null;

            // Collects matches from every list, comparing the operation without regard to case.
            foreach (var nodeList in Values)
            {

                leafHandle = nodeList.Where(content => content is Leaf && (((Leaf)content).Operation.Equals(operation, StringComparison.InvariantCultureIgnoreCase))).ToList();
                if (leafHandle.Count > 0)
                {
                    matchedContents.AddRange(leafHandle);
                }

            }
            return matchedContents;
        }

        /// <summary>
        /// module must match exactly, case included; with no hit in any list the result is null.
        /// </summary>
        public Leaf GetFirstNormalLeafByModule(string module)
        {
            IContent leafHandle = null;
            foreach (var nodeList in Values)
            {
                // Only leaves with no operation attribute count as normal; ELNEREN document content is
                // excluded by type name.
                leafHandle = nodeList.Where(content => content is Leaf && (((Leaf)content).Module == module &&
                content.GetType().Name != "ElnerenDocContent" &&
                ((Leaf)content).Operation.Equals(string.Empty, StringComparison.InvariantCultureIgnoreCase))).FirstOrDefault();

                if (leafHandle != null)
                    break;
            }
            return leafHandle as Leaf;
        }

        public List<IContent> GetAllNodeContents()
        {
            var nodeContentsToReturn = new List<IContent>();

            // Flattens all lists in enumeration order, so an item held in several lists appears
            // once per list.
            if (Count > 0)
            {
                foreach (var nodeList in Values)
                {
                    nodeContentsToReturn.AddRange(nodeList);
                }
            }

            return nodeContentsToReturn;
        }

        public NodeContentDictionary()
        { }
    }
}
