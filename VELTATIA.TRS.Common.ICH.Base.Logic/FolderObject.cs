/*
 * Adds ICH-specific behaviour to the core folder object: choosing which metadata entry names a
 * folder from the prefix its TemplateNodeID starts with, checking that this folder name is
 * present, comparing dosage form and strength, and loading all folder objects of a submission from
 * the database. The helpers for template node IDs, metadata names and configuration are created
 * lazily on first use, while the appendix and product objects come from factories injected by
 * Unity.
 */
using System;
using System.Data;
using Unity;
using System.Collections;
using VELTATIA.TRS.Common.ICH.Base.Interface;
using IProduct = VELTATIA.TRS.Common.ICH.Base.Interface.IProduct;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Domain;
using log4net;
using VELTATIA.TRS.Common.Core.Logic.Helper;

namespace VELTATIA.TRS.Common.ICH.Base.Logic
{
	public class FolderObject : Core.Logic.FolderObject
	{
		private IObjectGenerator _objectGenerator;

		[Dependency]
		public Func<IAppendix32A> CreateAppendix32A { get; set; }

		[Dependency]
		public Func<IProduct> CreateProduct { get; set; }

		[Dependency]
		public Func<IObjectGenerator> CreateObjectGenerator { get; set; }

		private ILog _log = LogManager.GetLogger(typeof(FolderObject));

		/// <summary>
		/// Created once from the injected factory; it stays null when no factory was set, and
		/// HasMetadataFolderName then only logs the failed configuration lookup.
		/// </summary>
		protected IObjectGenerator ObjectGenerator
		{
			get
			{
				if (_objectGenerator == null && CreateObjectGenerator != null)
				{
					_objectGenerator = CreateObjectGenerator();
				}
				return _objectGenerator;
			}
		}

		/// <summary>
		/// Gets the Template Node ID object.
		/// </summary>
		public TemplateNodeId _templateNodeId
		{
			// Built on first access and reused afterwards; _metadataVariable below works the same
			// way.
			get
			{
				if (templateNodeId == null)
					templateNodeId = new TemplateNodeId();
				return templateNodeId;
			}

		}

		/// <summary>
		/// Gets the Metadata variable object.
		/// </summary>
		public MetadataVariable _metadataVariable
		{
			get
			{
				if (metadataVariable == null)
					metadataVariable = new MetadataVariable();
				return metadataVariable;
			}
		}

		private TemplateNodeId templateNodeId = null;
		private MetadataVariable metadataVariable = null;

		public override System.Collections.CollectionBase GetFolderObjects(long submissionKey)
		{
			FolderObjectCollection folderObject = new FolderObjectCollection();
			DataSet ds = GetDBFolderNodeRepository().GetFolderNodesbySubmission(submissionKey);
			// No rows yields an empty collection; otherwise each row becomes a new folder object
			// filled through Data2Object, in row order.
			if (ds.Tables[0].Rows.Count == 0)
				return folderObject;
			foreach (DataRow row in ds.Tables[0].Rows)
			{
				IFolderObject ctrlFolder = CreateFolderObject();
				ctrlFolder.DataModel = ctrlFolder.Data2Object(row);
				folderObject.Add(ctrlFolder);
			}
			ds.Dispose();
			return folderObject;
		}

		/// <summary>
		/// Picks the folder name by template node ID prefix and by the placeholder the title starts
		/// with, such as ${Product or ${Excipient; any combination not handled returns an empty
		/// string, as does a node group without a metadata collection.
		/// </summary>
		public override string GetMetadataFolderName(string metadataTitle)
		{
			MetaDataCollection mdc = NodeGroup.Properties as MetaDataCollection;
			if (mdc == null)
			{
				return string.Empty;
			}

			if (TemplateNodeID.StartsWith(_templateNodeId.IchM23S) || TemplateNodeID.StartsWith(_templateNodeId.IchM32S))
			{
				return mdc.GetMetaDataValue(_metadataVariable.SubstanceMetadataFolderName);
			}
			else if (TemplateNodeID.StartsWith(_templateNodeId.IchM32P) || TemplateNodeID.StartsWith(_templateNodeId.IchM32P))
			{
				// Reached only when the ID also starts with the IchM32P prefix; for IchM32P4 the
				// product folder name comes from the parent group and the excipient one from this
				// group.
				if (TemplateNodeID.StartsWith(_templateNodeId.IchM32P4))
				{
					if (metadataTitle.StartsWith("${Excipient"))
						return mdc.GetMetaDataValue(_metadataVariable.ExcipientMetadataFolderName);
					else if (metadataTitle.StartsWith("${Product"))
					{
						MetaDataCollection pmdc = NodeGroup.ParentGroup.Properties as MetaDataCollection;
						if (pmdc == null)
						{
							return string.Empty;
						}
						return pmdc.GetMetaDataValue(_metadataVariable.ProductMetadataFolderName);
					}
				}
				else if (TemplateNodeID.StartsWith(_templateNodeId.IchM32P) && metadataTitle.StartsWith("${Product"))
				{
					return mdc.GetMetaDataValue(_metadataVariable.ProductMetadataFolderName);
				}
			}
			else if (TemplateNodeID.StartsWith(_templateNodeId.IchM273) || TemplateNodeID.StartsWith(_templateNodeId.IchM535))
			{
				return mdc.GetMetaDataValue(_metadataVariable.IndicationMetadataFolderName);
			}
			else if (TemplateNodeID.StartsWith(_templateNodeId.IchM32A1) || TemplateNodeID.StartsWith(_templateNodeId.IchM32A2))
			{
				string folderName = string.Empty;

				// Advanced templates take the appendix folder-name metadata; otherwise, or when
				// that is empty, the title prefix chooses the substance folder name, the
				// manufacturer value or the product folder name.
				if (((Core.Logic.NodeGroup)this.NodeGroup).Template.IsAdvancedTemplate)
				{
					folderName = mdc.GetMetaDataValue(_metadataVariable.Appendix32AMetadataFolderName);
				}

				if (StringHelper.IsNullOrEmpty(folderName, true))
				{
					if (metadataTitle.StartsWith("${Substance"))
					{
						folderName = mdc.GetMetaDataValue(_metadataVariable.SubstanceMetadataFolderName);
					}
					if (metadataTitle.StartsWith("${Manufacturer"))
					{
						folderName = mdc.GetMetaDataValue(_metadataVariable.Manufacturer);
					}
					if (metadataTitle.StartsWith("${Product"))
					{
						folderName = mdc.GetMetaDataValue(_metadataVariable.ProductMetadataFolderName);
					}
				}

				if (!StringHelper.IsNullOrEmpty(folderName, true))
				{
					// Names longer than 64 characters are shortened with FormatTitle to a
					// 64-character limit.
					if (folderName.Length > 64)
						folderName = new DmsDocumentHelper().FormatTitle(folderName, 64, false);
				}

				return folderName;
			}
			else if (TemplateNodeID.StartsWith(_templateNodeId.IchM32A3))
			{
				// Unlike the other branches this returns the whole title with the ${Novel
				// Excipient} placeholder replaced; an empty name falls through to an empty string.
				string novelExcipientName = mdc.GetMetaDataValue(_metadataVariable.NovelExcipientMetadataFolderName);
				if (!StringHelper.IsNullOrEmpty(novelExcipientName, true))
					return metadataTitle.Replace("${Novel Excipient}", novelExcipientName);
			}
			return string.Empty;
		}

		/// <summary>
		/// Dosage form equals
		/// </summary>
		/// <param name="dosageForm">The dosageform value.</param>
		/// <param name="dosageStrength">The dosageStrength value.</param>
		/// <returns>Ture or false.</returns>
		public override bool DosageFormEquals(string dosageForm, string dosageStrength)
		{
			string folderDosageForm = null;
			string folderDosageStrength = null;
			// Takes the first non-empty dosage form and dosage strength among the recursive
			// properties, then lets a new product object do the comparison.
			foreach (IMetaData m in NodeGroup.RecursiveProperties)
			{
				if (m.Name == _metadataVariable.DosageForm && StringHelper.IsNullOrEmpty(folderDosageForm, true))
					folderDosageForm = m.Value;
				if (m.Name == _metadataVariable.DosageStrength && StringHelper.IsNullOrEmpty(folderDosageStrength, true))
					folderDosageStrength = m.Value;
			}
			return CreateProduct().DosageFormEquals(dosageForm, dosageStrength, folderDosageForm, folderDosageStrength);
		}

		/// <summary>
		/// Determines whether [has metadata folder name].
		/// </summary>
		/// <param name="region">The region.</param>
		/// <returns>bool.</returns>
		public override bool HasMetadataFolderName(string region, string regionDTDVersion)
		{
			try
			{
				// When the DisableICHMetadata setting for this region and DTD version is true,
				// every folder passes; a failed lookup or Convert.ToBoolean is only logged, and
				// the metadata check runs instead.
				bool DisableICHMetadata = Convert.ToBoolean(ObjectGenerator.GetSpecificConfiguration("DisableICHMetadata", region, regionDTDVersion, false.ToString()));
				if (DisableICHMetadata)
				{
					return true;
				}
			}
			catch (Exception ex)
			{
				_log.Info("Failed to get DisableICHMetadata configuration: ", ex);
			}
			MetaDataCollection mdc = NodeGroup.Properties as MetaDataCollection;
			if (mdc == null)
				return false;
			string folderName = string.Empty;
			// Without a metadata collection the folder fails; node IDs with none of the listed
			// prefixes pass, and the listed ones pass only when the chosen value is non-empty.
			if (TemplateNodeID.StartsWith(_templateNodeId.IchM32S))
			{
				folderName = mdc.GetMetaDataValue(_metadataVariable.SubstanceMetadataFolderName);
			}
			else if (TemplateNodeID.StartsWith(_templateNodeId.IchM32P))
			{
				folderName = mdc.GetMetaDataValue(_metadataVariable.ProductMetadataFolderName);
				// For IchM32P4 the excipient folder name replaces the product folder name read
				// just before.
				if (TemplateNodeID.StartsWith(_templateNodeId.IchM32P4))
				{
					folderName = mdc.GetMetaDataValue(_metadataVariable.ExcipientMetadataFolderName);
				}
			}
			else if (TemplateNodeID.StartsWith(_templateNodeId.IchM535))
			{
				folderName = mdc.GetMetaDataValue(_metadataVariable.IndicationMetadataFolderName);
			}
			else if (TemplateNodeID.StartsWith(_templateNodeId.IchM32A1) || TemplateNodeID.StartsWith(_templateNodeId.IchM32A2))
			{
				IAppendix32A appendix32a = CreateAppendix32A();
				string appendix32A = mdc.GetMetaDataValue(_metadataVariable.Is32AAppendixMetadata, string.Empty);
				// Whenever IsNew32ATemplate is true the appendix folder name is read, whatever the
				// Is32AAppendix flag holds; if that is empty, a title starting with Product uses
				// the product folder name and any other title the manufacturer value.
				if (appendix32a.IsNew32ATemplate() && appendix32A == "true")
				{
					folderName = mdc.GetMetaDataValue(_metadataVariable.Appendix32AMetadataFolderName);
				}
				else if (appendix32a.IsNew32ATemplate())
				{
					folderName = mdc.GetMetaDataValue(_metadataVariable.Appendix32AMetadataFolderName);
				}
				if (StringHelper.IsNullOrEmpty(folderName, true))
				{
					if (Title.StartsWith("Product"))
					{
						folderName = mdc.GetMetaDataValue(_metadataVariable.ProductMetadataFolderName);
					}
					else
					{
						folderName = mdc.GetMetaDataValue(_metadataVariable.Manufacturer);
					}
				}
			}
			else if (TemplateNodeID.StartsWith(_templateNodeId.IchM32A3))
			{
				folderName = mdc.GetMetaDataValue(_metadataVariable.NovelExcipientMetadataFolderName);
			}
			else
				return true;

			if (StringHelper.IsNullOrEmpty(folderName, true))
				return false;
			return true;
		}
	}
}
