/*
 * Map from long node keys to page counters, with lookups by absolute page, volume and source file.
 * Values are stored in the inherited hashtable; several readers cast them to this namespace's
 * PageCounter class, so entries of another IPageCounter type are skipped or make those readers
 * fail. Enumeration order follows the hashtable, so "first match" results have no defined order
 * among counters that overlap.
 */
using VELTATIA.TRS.Common.Core.Interface;
using System.Collections;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Objects
{
    public class PageCounterMap : DictionaryBase
    {
        public PageCounterMap()
            : base()
        {
        }

        /// <summary>
        /// Looks only at counters whose node lies in curVolume. The start page counts and the end
        /// page does not: a counter spanning 10 to 15 matches pages 10 to 14. Returns null when no
        /// counter covers the page.
        /// </summary>
        public IPageCounter FindCounterWithPageNum(int pageNum, IVolume curVolume)
        {
            IDictionaryEnumerator ide = GetEnumerator();
            while (ide.MoveNext())
            {
                IPageCounter pgCounter = ide.Value as PageCounter;
                if (curVolume.ID == pgCounter.PubNode.Volume.ID)
                {
                    if (pageNum >= pgCounter.AbsoluteStartPage && pageNum < pgCounter.AbsoluteEndPage)
                        return pgCounter;
                }
            }
            return null;
        }

        public void Add(long key, IPageCounter value)
        {
            // Hashtable.Add throws if the key is already present; the indexer setter replaces
            // instead.
            InnerHashtable.Add(key, value);
        }

        public void Remove(long key)
        {
            InnerHashtable.Remove(key);
        }

        public bool ContainsKey(long key)
        {
            return (InnerHashtable.ContainsKey(key));
        }

        public bool ContainsValue(IPageCounter value)
        {
            return (InnerHashtable.ContainsValue(value));
        }

        public bool Contains(object entry)
        {
            return InnerHashtable.Contains(entry);
        }

        public Hashtable Clone()
        {
            return InnerHashtable.Clone() as Hashtable;
        }

        public new long[] Keys
        {
            get
            {
                int size = InnerHashtable.Keys.Count;
                long[] keys = new long[size];
                // Copying into long[] requires that every key was stored as a long, which the
                // typed Add and indexer ensure.
                InnerHashtable.Keys.CopyTo(keys, 0);
                return keys;
            }
        }

        public IPageCounter[] Values
        {
            get
            {
                // The array is typed PageCounter[], so copying fails if any stored value is
                // another IPageCounter type.
                IPageCounter[] pageCounters = new PageCounter[InnerHashtable.Values.Count];
                InnerHashtable.Values.CopyTo(pageCounters, 0);
                return pageCounters;
            }
        }

        public DictionaryBase GetWithVolume(IVolume vol)
        {
            PageCounterMap retMap = new PageCounterMap();
            foreach (DictionaryEntry pEntry in this)
            {
                // Builds a new map holding the entries whose counter's NodeVolume ID matches vol.
                // The counters are the same objects, not copies.
                if ((pEntry.Value as PageCounter).NodeVolume.ID == vol.ID) retMap.Add((long)pEntry.Key, (PageCounter)pEntry.Value);
            }
            return retMap;
        }

        public IPageCounter GetWithGivenFile(IDmsRendition rendition, string contentType)
        {
            foreach (PageCounter counter in Values)
            {
                // The rendition is compared by reference and the content type by exact string
                // match.
                if (counter.PubNode.DmsRendition == rendition && counter.ContentType == contentType)
                    return counter;
            }
            return null;
        }

        public new IPageCounter this[long key]
        {
            // A missing key, or a value that is not this PageCounter class, returns null.
            get { return InnerHashtable[key] as PageCounter; }
            set { InnerHashtable[key] = value; }
        }

    }

}
