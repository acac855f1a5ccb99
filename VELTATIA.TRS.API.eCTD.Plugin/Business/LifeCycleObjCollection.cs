/*
 * Typed list of LifeCycleObj built on CollectionBase, whose members wrap and cast the untyped
 * inner list. IndexOf, Remove and Contains go through LifeCycleObj.Equals, so they match items by
 * DMS initial ID and leaf parent folder rather than by reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    public class LifeCycleObjCollection : System.Collections.CollectionBase
    {
        public LifeCycleObj this[int index]
        {
            get
            {
                return ((LifeCycleObj)List[index]);
            }
            set
            {
                List[index] = value;
            }
        }
        public int Add(LifeCycleObj value)
        {
            return (List.Add(value));
        }

        public int IndexOf(LifeCycleObj value)
        {
            return (List.IndexOf(value));
        }

        /// <summary>
        /// Returns null instead of throwing when the collection is empty; GetLast does the same.
        /// </summary>
        public LifeCycleObj GetFirst()
        {
            if (Count > 0)
            {
                return this[0];
            }
            else
            {
                return null;
            }
        }

        public LifeCycleObj GetLast()
        {
            if (Count > 0)
            {
                return this[Count - 1];
            }
            else
            {
                return null;
            }
        }
        public void Insert(int index, LifeCycleObj value)
        {
            List.Insert(index, value);
        }

        public void Remove(LifeCycleObj value)
        {
            List.Remove(value);
        }

        public bool Contains(LifeCycleObj value)
        {
            return (List.Contains(value));
        }
    }
}
