/*
 * Holds base logic for ICH indication folders: a length limit for a metadata folder name, and a
 * one-step move up or down within a list of node groups. The move swaps the SortOrder values of
 * two neighbouring groups, saves both with UpdateDb, moves the group in the list to match, and
 * then refreshes the parent group's relations.
 */
using System;
using System.Collections.Generic;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.eCTD.ICH.Base.Interface.Enum;
using Unity;

namespace VELTATIA.TRS.eCTD.ICH.Base.Logic
{
    /// <summary>
    /// ICH indication logic
    /// </summary>
    public abstract class ICHIndicationLogic
    {
        /// <summary>
        /// Injected by Unity through the Dependency attribute; the Lazy wrapper resolves the
        /// service only on first Value access.
        /// </summary>
        [Dependency]
        public Lazy<IServiceHelper> ServiceHelper { get; set; }

        /// <summary>
        /// Determines whether length of MetaData Folder is valid
        /// </summary>
        /// <param name="folderName"></param>
        /// <returns></returns>
        public virtual bool IsMetadataFolderLengthValid(string folderName)
        {
            // Names of up to 64 characters pass: 64 characters returns true and 65 returns false;
            // a null name throws on Length.
            int folderNameLength = 64;

            if (folderName.Length > folderNameLength)
            {
                return false;
            }
            else
                return true;
        }

        /// <summary>
        /// Resets NodeGroup Collection
        /// </summary>
        /// <param name="ngColl"></param>
        /// <param name="operation"></param>
        /// <param name="index"></param>
        public virtual void ResetNodeGroupCollection(List<INodeGroup> ngColl, Operation operation, int index)
        {
            double tempSortOrderNextFolder = 0;
            double tempSortOrderCurentFolder = 0;
            INodeGroup transfrmngObj = null;
            int nextFolderIndex = 0;
            if (operation == Operation.MoveUp)
            {
                // MoveUp at index 0 gives -1 and returns before anything is changed or saved.
                nextFolderIndex = index - 1;
                if (nextFolderIndex < 0)
                    return;

                // Swaps the sort values; e.g. MoveUp at index 2 (SortOrder 3) with index 1
                // (SortOrder 2) leaves index 2 at 2 and index 1 at 3.
                tempSortOrderNextFolder = ngColl[index].DataModel.SortOrder.Value;
                tempSortOrderCurentFolder = tempSortOrderNextFolder;


                ngColl[index].DataModel.SortOrder = ngColl[nextFolderIndex].DataModel.SortOrder;
                ngColl[nextFolderIndex].DataModel.SortOrder = tempSortOrderCurentFolder;
            }
            if (operation == Operation.MoveDown)
            {
                nextFolderIndex = index + 1;
                if (nextFolderIndex > ngColl.Count - 1)
                    return;

                tempSortOrderNextFolder = ngColl[index].DataModel.SortOrder.Value;
                tempSortOrderCurentFolder = tempSortOrderNextFolder;


                ngColl[index].DataModel.SortOrder = ngColl[nextFolderIndex].DataModel.SortOrder;
                ngColl[nextFolderIndex].DataModel.SortOrder = tempSortOrderCurentFolder;
            }

            // Both groups are saved before the list is reordered; the group at index is then
            // reinserted at the neighbour's slot, so ngColl[index] afterwards is the former
            // neighbour, whose parent is refreshed.
            ngColl[index].UpdateDb();
            ngColl[nextFolderIndex].UpdateDb();
            transfrmngObj = ngColl[index];
            ngColl.RemoveAt(index);
            ngColl.Insert(nextFolderIndex, transfrmngObj);
            ngColl[index].ParentGroup.RefreshRelation();
        }
    }
}
