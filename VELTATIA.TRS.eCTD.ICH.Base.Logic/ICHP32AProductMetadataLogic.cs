/*
 * Manages product metadata values (product, substance, dosage form, dosage strength, manufacturer)
 * and their folder name. It converts between an empty string and the "[Empty]" marker, detects
 * blank sets and surrounding whitespace, and validates each value against named rules through
 * ICHFrameworkCommon. It also creates and stores a metadata record on a node group and reorders
 * sibling node groups by swapping sort orders. ValidateMetadata runs the blank checks first and
 * then hands off to IsMetadataValid. CreateMetadata and ResetNodeGroupCollection write through
 * InsertDb/UpdateDb before refreshing group relations.
 */
using System;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.eCTD.ICH.Base.Interface.Enum;
using Unity;

namespace VELTATIA.TRS.eCTD.ICH.Base.Logic
{
    /// <summary>
    /// Product Metadata Logic
    /// </summary>
    public abstract class ICHP32AProductMetadataLogic
    {
        /// <summary>
        /// Injected by Unity through the Dependency attribute; Lazy defers resolving the service
        /// until Value is first read.
        /// </summary>
        [Dependency]
        public Lazy<IServiceHelper> ServiceHelper { get; set; }

        /// <summary>
        /// Gets or sets the create frameworkcommon.
        /// </summary>
        /// <value>The create frameworkcommon.</value>
        [Dependency]
        public Lazy<ICHFrameworkCommon> CreateFrameworkcommon { get; set; }

        /// <summary>
        /// Injected factory delegate; CreateMetadata calls it with the node group, name, value,
        /// sort order and file name to build each new IMetaData.
        /// </summary>
        [Dependency]
        public Func<INodeGroup, string, string, long, string, IMetaData> CreateMetadata5Params { get; set; }

        /// <summary>
        /// Resets product metadata value to string empty when input metadata value is [Empty]
        /// </summary>
        /// <param name="mdValue"></param>
        /// <returns>mdValue</returns>
        public virtual string ResetEmptyString(string mdValue)
        {
            // Only the "[Empty]" marker, as matched by StringHelper.Equals, becomes an empty
            // string; any other value is returned as given. ResetData performs the reverse
            // mapping, so "" becomes "[Empty]" and then "" again.
            string md_value = mdValue;

            if (StringHelper.Equals(mdValue, "[Empty]", true, true, true))
            {
                md_value = string.Empty;
            }

            return md_value;
        }

        /// <summary>
        /// Resets product metadata value with [Empty] when input metadata value is string empty
        /// </summary>
        /// <param name="mdValue"></param>
        /// <returns>mdValue</returns>
        public virtual string ResetData(string mdValue)
        {
            string md_value = mdValue;

            // Any value that StringHelper.IsNullOrEmpty accepts is replaced by the "[Empty]"
            // marker; other values pass through unchanged.
            if (StringHelper.IsNullOrEmpty(mdValue, true))
            {
                md_value = "[Empty]";
            }

            return md_value;
        }

        /// <summary>
        /// Determines whether metadata is null and empty
        /// </summary>
        /// <param name="product"></param>
        /// <param name="substance"></param>
        /// <param name="dosageForm"></param>
        /// <param name="dosageStrength"></param>
        /// <param name="manufacturer"></param>
        /// <returns></returns>
        public virtual bool IsMetadataNullAndEmpty(string product, string substance, string dosageForm, string dosageStrength, string manufacturer)
        {
            // Returns true only when all five fields are blank, meaning "[Empty]", "[NULL]" or
            // empty by StringHelper; e.g. product "Aspirin" with the other four "[Empty]" gives
            // false. The folder name is not part of this test.
            if ((StringHelper.Equals(product, "[Empty]", true, true, true) || StringHelper.Equals(product, "[NULL]", true, true, true) || StringHelper.IsNullOrEmpty(product, true)) &&
                (StringHelper.Equals(substance, "[Empty]", true, true, true) || StringHelper.Equals(substance, "[NULL]", true, true, true) || StringHelper.IsNullOrEmpty(substance, true)) &&
                (StringHelper.Equals(dosageForm, "[Empty]", true, true, true) || StringHelper.Equals(dosageForm, "[NULL]", true, true, true) || StringHelper.IsNullOrEmpty(dosageForm, true)) &&
                (StringHelper.Equals(dosageStrength, "[Empty]", true, true, true) || StringHelper.Equals(dosageStrength, "[NULL]", true, true, true) || StringHelper.IsNullOrEmpty(dosageStrength, true)) &&
                    ((StringHelper.Equals(manufacturer, "[Empty]", true, true, true) || StringHelper.Equals(manufacturer, "[NULL]", true, true, true) || StringHelper.IsNullOrEmpty(manufacturer, true))))
            {
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Create Metadata
        /// </summary>
        /// <param name="ng"></param>
        /// <param name="metaDataName"></param>
        /// <param name="metadataValue"></param>
        /// <param name="sortOrder"></param>
        /// <param name="_metaDataFileName"></param>
        /// <param name="ichNodeGroup"></param>
        /// <returns></returns>
        public virtual IMetaData CreateMetadata(INodeGroup ng, string metaDataName, string metadataValue, long sortOrder, string _metaDataFileName, INodeGroup ichNodeGroup)
        {
            // The "[Empty]" marker is stored as an empty string, the same mapping as
            // ResetEmptyString.
            if (StringHelper.Equals(metadataValue, "[Empty]", true, true, true))
            {
                metadataValue = string.Empty;
            }

            // Properties must hold a MetaDataCollection; otherwise the as cast yields null and the
            // Add below throws.
            MetaDataCollection metaData = ng.Properties as MetaDataCollection;

            // The new record is inserted into the database before it joins the collection; the
            // collection is then assigned back and the node group itself is saved.
            IMetaData md = this.CreateMetadata5Params(ng, metaDataName, metadataValue, sortOrder, _metaDataFileName);
            md.InsertDb();
            metaData.Add(md);
            ng.Properties = metaData;

            ng.UpdateDb();
            // Relations are refreshed on both the passed ICH node group and ng's parent after the
            // writes above.
            ichNodeGroup.RefreshRelation();
            ng.ParentGroup.RefreshRelation();



            return md;
        }

        /// <summary>
        /// Resets NodeGroup Collection
        /// </summary>
        /// <param name="ngColl"></param>
        /// <param name="operation"></param>
        /// <param name="index"></param>
        public virtual void ResetNodeGroupCollection(ref NodeGroupCollection ngColl, Operation operation, int index)
        {
            // Uses the same swap-and-move as the list version in ICHIndicationLogic, but on a
            // NodeGroupCollection; e.g. MoveDown at index 0 (SortOrder 1) with index 1 (SortOrder
            // 2) leaves index 0 at 2 and index 1 at 1.
            double tempSortOrderNextFolder = 0;
            double tempSortOrderCurentFolder = 0;
            INodeGroup transfrmngObj = null;
            int nextFolderIndex = 0;
            if (operation == Operation.MoveUp)
            {
                nextFolderIndex = index - 1;
                if (nextFolderIndex < 0)
                    return;

                tempSortOrderNextFolder = ngColl[index].DataModel.SortOrder.Value;
                tempSortOrderCurentFolder = tempSortOrderNextFolder;


                ngColl[index].DataModel.SortOrder = ngColl[nextFolderIndex].DataModel.SortOrder;
                ngColl[nextFolderIndex].DataModel.SortOrder = tempSortOrderCurentFolder;
            }
            if (operation == Operation.MoveDown)
            {
                nextFolderIndex = index + 1;
                // MoveDown on the last element has no neighbour below it and returns without
                // changing or saving anything.
                if (nextFolderIndex > ngColl.Count - 1)
                    return;

                tempSortOrderNextFolder = ngColl[index].DataModel.SortOrder.Value;
                tempSortOrderCurentFolder = tempSortOrderNextFolder;


                ngColl[index].DataModel.SortOrder = ngColl[nextFolderIndex].DataModel.SortOrder;
                ngColl[nextFolderIndex].DataModel.SortOrder = tempSortOrderCurentFolder;
            }

            // Both groups are saved before the collection is reordered; after the move,
            // ngColl[index] is the former neighbour, and its parent group is refreshed.
            ngColl[index].UpdateDb();
            ngColl[nextFolderIndex].UpdateDb();
            transfrmngObj = ngColl[index];
            ngColl.RemoveAt(index);
            ngColl.Insert(nextFolderIndex, transfrmngObj);
            ngColl[index].ParentGroup.RefreshRelation();
        }

        /// <summary>
        /// Gets truncated string
        /// </summary>
        /// <param name="title"></param>
        /// <param name="maxLength"></param>
        /// <returns></returns>
        public virtual string GetTruncatedString(string title, int maxLength)
        {
            // Keeps the first maxLength characters, e.g. "Paracetamol" with 5 gives "Parac";
            // shorter titles come back unchanged. A negative maxLength makes Substring throw, and
            // a null title throws on Length.
            if (title.Length > maxLength)
            {
                title = title.Substring(0, maxLength);
            }
            return title;
        }

        /// <summary>
        /// Contains trailing spaces
        /// </summary>
        /// <param name="product"></param>
        /// <param name="substance"></param>
        /// <param name="dosageForm"></param>
        /// <param name="dosageStrength"></param>
        /// <param name="manufacturer"></param>
        /// <param name="prod32aFolder"></param>
        /// <returns></returns>
        public virtual bool ContainsTrailingSpaces(string product, string substance, string dosageForm, string dosageStrength, string manufacturer, string prod32aFolder)
        {
            // Trim removes whitespace at both ends, so leading spaces also make the result true;
            // e.g. "Aspirin " has length 8 but 7 once trimmed. All six values are checked with no
            // early exit, and a null value throws.
            bool doesContainsTrailingSpaces = false;
            if (product.Trim().Length != product.Length)
            {
                doesContainsTrailingSpaces = true;
            }
            if (substance.Trim().Length != substance.Length)
            {
                doesContainsTrailingSpaces = true;
            }
            if (dosageForm.Trim().Length != dosageForm.Length)
            {
                doesContainsTrailingSpaces = true;
            }
            if (dosageStrength.Trim().Length != dosageStrength.Length)
            {
                doesContainsTrailingSpaces = true;
            }
            if (manufacturer.Trim().Length != manufacturer.Length)
            {
                doesContainsTrailingSpaces = true;
            }

            if (prod32aFolder.Trim().Length != prod32aFolder.Length)
            {
                doesContainsTrailingSpaces = true;
            }

            return doesContainsTrailingSpaces;
        }

        /// <summary>
        /// Determines whether metadata is valid
        /// </summary>
        /// <param name="product"></param>
        /// <param name="substance"></param>
        /// <param name="manufacturer"></param>
        /// <param name="dosageForm"></param>
        /// <param name="dosageStrength"></param>
        /// <param name="folderName"></param>
        /// <param name="allowAmpersandInDosageAttributes"></param>
        /// <returns></returns>
        public virtual bool IsMetadataValid(string product, string substance, string manufacturer, string dosageForm, string dosageStrength, string folderName, bool allowAmpersandInDosageAttributes)
        {
            // Checks the fields in order and returns false at the first one that fails its rule
            // key. Product, substance and manufacturer always use "Validate.Metadata". Note that
            // manufacturer is the third parameter here, whereas ValidateMetadata takes it fifth.
            if (!this.CreateFrameworkcommon.Value.IsMetadataValid(product, "Validate.Metadata"))
            {
                return false;
            }
            else if (!this.CreateFrameworkcommon.Value.IsMetadataValid(substance, "Validate.Metadata"))
            {
                return false;
            }
            else if (!this.CreateFrameworkcommon.Value.IsMetadataValid(manufacturer, "Validate.Metadata"))
            {
                return false;
            }
            else
            {
                // Only dosage form and dosage strength switch to the ampersand-allowing rule when
                // the flag is set.
                string metadataValidation = "Validate.Metadata";
                if (allowAmpersandInDosageAttributes)
                {
                    metadataValidation = "Validate.Metadata.AllowAmpersand";
                }

                if (!this.CreateFrameworkcommon.Value.IsMetadataValid(dosageForm, metadataValidation))
                {
                    return false;
                }
                else if (!this.CreateFrameworkcommon.Value.IsMetadataValid(dosageStrength, metadataValidation))
                {
                    return false;
                }
            }

            // The folder name is checked last, with its own "Validate.FolderName" rule.
            if (!this.CreateFrameworkcommon.Value.IsMetadataValid(folderName, "Validate.FolderName"))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Validates metadata
        /// </summary>
        /// <param name="product"></param>
        /// <param name="substance"></param>
        /// <param name="dosageForm"></param>
        /// <param name="dosageStrength"></param>
        /// <param name="manufacturer"></param>
        /// <param name="folderName"></param>
        /// <param name="allowAmpersandInDosageAttributes"></param>
        /// <returns></returns>
        public virtual bool ValidateMetadata(string product, string substance, string dosageForm, string dosageStrength, string manufacturer, string folderName, bool allowAmpersandInDosageAttributes)
        {
            // Rejects the set when all five values are blank; a single filled value lets it
            // through this check. Any remaining blank fields are still passed on to
            // IsMetadataValid.
            if (IsMetadataNullAndEmpty(product, substance, dosageForm, dosageStrength, manufacturer))
            {
                return false;
            }
            else if (StringHelper.IsNullOrEmpty(folderName, true) || StringHelper.Equals(folderName, "[NULL]", true, true, true) || StringHelper.Equals(folderName, "[Empty]", true, true, true))
            {
                return false;
            }
            else 
            {
                // Arguments are passed by name into IsMetadataValid's different parameter order,
                // with manufacturer moved to third place.
                bool isMetadataValid = IsMetadataValid(product, substance, manufacturer, dosageForm, dosageStrength, folderName, allowAmpersandInDosageAttributes);
                if (!isMetadataValid)
                {
                    return false;
                }
                return true;
            }
        }
    }
}
