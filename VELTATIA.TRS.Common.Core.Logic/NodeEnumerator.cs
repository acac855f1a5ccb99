/*
 * Walks a SortedList of publication nodes by position, reporting each node's SortOrder as the key
 * and the node itself as the value.
 */
using System;
using System.Collections;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;

namespace VELTATIA.TRS.Common.Core.Logic
{
    internal class NodeEnumerator : IDictionaryEnumerator
    {
        #region Variables

        /// <summary>
        /// -1 means before the first element; Reset returns here.
        /// </summary>
        private int _index = -1;
        private readonly SortedList _pubNodes = null;

        #endregion

        #region Constructors

        public NodeEnumerator(SortedList pubNodes)
        {
            _pubNodes = pubNodes;
        }

        #endregion

        #region IEnumerator Interface

        public void Reset()
        {
            _index = -1;
        }

        public object Current
        {
            // Not range-checked, so reading before the first MoveNext or after Reset makes
            // GetByIndex throw.
            get { return _pubNodes.GetByIndex(_index); }
        }

        public bool MoveNext()
        {
            // Stops at the last index, so the index never passes Count - 1 and calls after the end
            // keep returning false.
            if (_index < _pubNodes.Count - 1)
            {
                _index++;
                return true;
            }
            return false;
        }

        public object Key
        {
            get
            {
                // The key is read from the node's SortOrder rather than from the list's own stored
                // key; outside a valid position it is null.
                if (-1 < _index && _index < _pubNodes.Count)
                    return ((IPubNode) Current).SortOrder;
                return null;
            }
        }

        public object Value
        {
            get
            {
                if (-1 < _index && _index < _pubNodes.Count)
                    return Current;
                return null;
            }
        }

        public DictionaryEntry Entry
        {
            get
            {
                var entry = new DictionaryEntry();
                // Outside a valid position the entry keeps a null key and value.
                if (-1 < _index && _index < _pubNodes.Count)
                {
                    entry.Key = ((IPubNode) Current).SortOrder;
                    entry.Value = Current;
                }
                return entry;
            }
        }

        #endregion
    }
}
