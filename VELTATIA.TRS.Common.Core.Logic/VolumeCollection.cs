/*
 * Volume list kept by SortedList, ordered by each volume's double SortOrder key. Add resolves key
 * collisions by nudging the sort order upward. Position-based reads go through GetByIndex, while
 * lookups by volume go through the SortOrder key. Bulk operations such as cover and table handling
 * skip locked or grouped volumes. Compress removes volumes that have no start node.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using log4net;
using System;
using System.Collections;

namespace VELTATIA.TRS.Common.Core.Logic
{
    public class VolumeCollection : SortedList
    {

        /// <summary>
        /// Reads by sorted position. The setter ignores the index: it stores the value under its
        /// own SortOrder through SortedList's key indexer, which replaces any entry that already
        /// has that key.
        /// </summary>
        public new IVolume this[int index]
        {
            get
            {
                return (IVolume)GetByIndex(index);
            }
            set
            {
                this[value.SortOrder] = value;
            }
        }

        public bool ContainsLockedVolumes
        {
            get
            {
                foreach (IVolume v in this)
                {
                    if (v.IsLocked)
                        return true;
                }
                return false;
            }

        }
        public bool ContainsGroupedVolumes
        {
            get
            {
                foreach (IVolume v in this)
                {
                    if (v.IsGrouped)
                        return true;
                }
                return false;
            }

        }
        public bool ContainsLockedOrGroupedVolumes
        {
            get
            {
                foreach (IVolume v in this)
                {
                    if (v.IsLocked || v.IsGrouped)
                        return true;
                }
                return false;
            }

        }



        public void Add(IVolume value)
        {

            // A null volume is silently ignored.
            if (value == null)
                return;

            try
            {
                this.Add(value.SortOrder, value);
            }
            catch (ArgumentException)
            {
                // SortedList.Add throws ArgumentException for an existing key. The order is then
                // raised in 1e-11 steps until a free key is found, and that key is written back to
                // the volume. For example, if 3.0 and 3.00000000001 are both taken, the volume
                // lands at 3.00000000002.
                double sortOrder = value.SortOrder;

                /* 1e-11 is a chosen number. It is small enough to not screw up the increments of
                 * the sort order for 2 volumes to even a month apart; but big enough that it does
                 * not approach the computer rounding errors when using doubles. */
                while (true)
                {
                    sortOrder = sortOrder + 1e-11;

                    try
                    {
                        this.Add(sortOrder, value);
                        value.SortOrder = sortOrder;
                        break;
                    }
                    catch
                    {

                    }


                }

            }
            finally
            {
                // need to correct Names
                if (value.Name == "" && value.Publication != null)
                {
                    // Runs whether or not the add succeeded. It fills in an empty name from the
                    // publication's VolumeFormat; a null name or a missing publication is left
                    // untouched.
                    value.SetNameUsingFormatString(value.Publication.PubOptions.VolumeFormat);
                }

            }



        }

        public int IndexOf(IVolume value)
        {
            // Finds by key, not identity. The result is the position of whatever volume holds this
            // SortOrder, or -1 if none does.
            return this.IndexOfKey(value.SortOrder);
        }


        public void Remove(IVolume value)
        {
            // Removes by key, so it removes whichever entry occupies this SortOrder.
            this.Remove(value.SortOrder);
        }

        public bool Contains(IVolume value)
        {
            // Requires both the key and the value to be present, though not necessarily in the
            // same entry. ContainsValue is a linear scan.
            bool condition1 = this.ContainsKey(value.SortOrder);
            bool condition2 = this.ContainsValue(value);
            bool bRtn = condition1 && condition2;
            return bRtn;
        }

        /// <summary>
        /// Check the volume name if it already exists before.
        /// </summary>
        /// <param name="volumeName">volume name created</param>
        /// <param name="excludeVol">The volume to be excluded in checking</param>
        /// <returns>True - exists; False - not exists</returns>
        public bool Contains(string volumeName, IVolume excludeVol)
        {
            // Case-sensitive exact match on Name. Null entries and the volume whose ID equals
            // excludeVol's ID are skipped.
            for (int i = 0; i < this.Count; i++)
            {
                IVolume vol = this[i];
                if (vol != null)
                {
                    if (excludeVol != null)
                    {
                        if (vol.ID == excludeVol.ID)
                        {
                            continue;
                        }
                    }

                    if (vol.Name == volumeName)
                        return true;
                }
            }
            return false;
        }

        public IVolume GetFirst()
        {
            if (Count > 0)
                return this[0];
            else
                return null;
        }
        public IVolume GetLast()
        {
            if (Count > 0)
                return this[Count - 1];
            else
                return null;

        }

        public IVolume GetPrevious(IVolume vol)
        {
            // Returns null both for the first volume and for a volume whose SortOrder is absent
            // (IndexOf returns -1).
            if (this.IndexOf(vol) > 0)
                return this.GetByIndex(this.IndexOf(vol) - 1) as IVolume;
            else
                return null;
        }
        public IVolume GetNext(IVolume vol)
        {
            // Valid only for positions 0 through Count-2, so the last volume and missing volumes
            // yield null.
            if (this.IndexOf(vol) >= 0 && this.IndexOf(vol) < this.Count - 1)
                return this.GetByIndex(this.IndexOf(vol) + 1) as IVolume;
            else
                return null;
        }
        
        public IVolume GetVolume(long volId)
        {
            for (int i = 0; i < this.Count; i++)
            {
                if (this[i].ID == volId)
                    return this[i];
            }
            return null;
        }


        /// <summary>
        /// Each pass removes the first volume that has no StartNode, calls its DeleteDb and then
        /// recurses to rescan from the start. A pass that finds none returns at the last index. For
        /// example, with [A, B(no start), C(no start)] there are three passes: B is removed, then
        /// C, then nothing.
        /// </summary>
        public void Compress()
        {
            if (this.Count == 0)
                return;

            for (int i = 0; i < this.Count; i++)
            {
                IVolume vol = this[i];
                if (vol != null && vol.StartNode == null)
                {
                    this.Remove(vol);
                    vol.DeleteDb();
                    break;
                }

                if (i == this.Count - 1)
                    return;
            }

            this.Compress();
        }

        public IVolume GetFirstUnlockedAndUngrouped()
        {
            foreach (IVolume v in this)
            {
                if (!v.IsLocked && !v.IsGrouped)
                    return v;
            }
            return null;
        }

        public void CreateCoverNodes()
        {
            foreach (IVolume v in this)
            {
                if (!v.IsLocked && !v.IsGrouped)
                    v.CreateCoverNode();
            }
        }
        public void DeleteCoverNodes()
        {
            foreach (IVolume v in this)
            {
                if (!v.IsLocked && !v.IsGrouped)
                    v.DeleteCoverNode(false);
            }

            // Compresses the Volumes collection reached through the first entry's publication,
            // which may be a different instance from this one. The cast skips compression if that
            // collection is not a VolumeCollection.
            if (Count > 0 && this[0] != null)
            {
                VolumeCollection vols = this[0].Publication.Volumes as VolumeCollection;
                if (vols != null)
                    vols.Compress();
            }
        }

        public void UpdateCoverPages()
        {
            foreach (IVolume v in this)
            {
                // Also requires an existing cover page.
                if (!v.IsLocked && !v.IsGrouped && v.CoverPage != null)
                    v.UpdateCoverPage();
            }
        }


        public void DeleteVolumeTables()
        {
            foreach (IVolume v in this)
            {
                if (!v.IsLocked && !v.IsGrouped)
                    v.DeleteVolumeTable();
            }
        }

        public void DeleteVolumeTables(bool deleteCovers, bool compress)
        {
            foreach (IVolume v in this)
            {
                if (!v.IsLocked && !v.IsGrouped)
                    v.DeleteVolumeTable(deleteCovers, compress);
            }
        }

        /// <summary>
        /// Counts the volumes whose SortOrder is below this one's, starting from 1, and formats the
        /// result with five digits. With OneFilePerVolume output, a preceding volume counts only if
        /// its start module number equals this volume's, or if it has no start node. For example,
        /// the third volume in other output modes yields "00003".
        /// </summary>
        private string GetVolumeSequence(IVolume volume)
        {

            int startSeq = 1;
            if (volume.StartNode != null)
                startSeq = volume.StartNode.ModuleNum;

            int volumeSeq = 1;
            for (int i = 0; i < this.Count; i++)
            {
                IVolume vol = this[i];
                if (vol != null && vol.SortOrder >= volume.SortOrder)
                    break;

                int seq = startSeq;
                if (vol != null && vol.StartNode != null)
                    seq = vol.StartNode.ModuleNum;

                // count only publishable volumes
                // do not count additional binders (if outputType == onefilepervolume)
                if (vol != null && vol.Publication.PubOptions.OutputType == VELTATIA.TRS.Common.Data.Interface.Enums.OutputType.OneFilePerVolume)
                {
                    if(seq == startSeq)
                    volumeSeq++;
                }
                else
                    volumeSeq++;


            }
            return volumeSeq.ToString("00000");
        }
        /// <summary>
        /// Every foreach in this class iterates through this NodeEnumerator and casts each item to
        /// IVolume.
        /// </summary>
        public override IDictionaryEnumerator GetEnumerator()
        {
            return new NodeEnumerator(this);
        }


    }

    /// <summary>
    /// Carries a Locked flag that is fixed at construction.
    /// </summary>
    public class VolumeLockedChangedEventArgs : EventArgs
    {
        public bool Locked { get; }

        public VolumeLockedChangedEventArgs(bool locked)
        {
            this.Locked = locked;
        }
    }
}
