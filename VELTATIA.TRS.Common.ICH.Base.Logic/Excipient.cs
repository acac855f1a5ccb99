/*
 * Holds an excipient's name, folder name and product name, and carries the excipient operations
 * run against a product's node tree. UpdateExcipientFolders writes changed folder names into the
 * metadata of matching IchM32P4 node groups and saves them. GetMissedExcipients picks the new
 * excipients whose names the old set lacks. UpdateExcipients passes excipients to the drug product
 * opened on each IchM32P group whose metadata matches a product. IsControlOfExcipient compares a
 * folder's recursive metadata with product values kept in a session table.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Unity;
using VELTATIA.TRS.Common.ICH.Base.Interface;
using IProduct = VELTATIA.TRS.Common.ICH.Base.Interface.IProduct;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;

namespace VELTATIA.TRS.Common.ICH.Base.Logic
{
	public class Excipient : IExcipient
	{
		private readonly TemplateNodeId _templateNodeId = new TemplateNodeId();

		private readonly MetadataVariable _metadataVariable = new MetadataVariable();
		public string Name { get; } = null;

		public string FolderName { get; set; } = null;

		public string Product { get; } = null;
		/// <summary>
		/// Gets the IDs of the template node.
		///  These IDs indicates wether the application should evaluate the excipient node
		///  when the data in the product object change.
		///  class: Excipent.
		/// </summary>
		public string[] TemplateNodeIds
		{
			// Builds a new one-element array on each call, holding only the IchM32P4 node ID.
			get
			{
				List<string> lstTemplateNodeIds = new List<string>() { _templateNodeId.IchM32P4 };
				return lstTemplateNodeIds.ToArray();
			}
		}

		/// <summary>
		/// Injected by Unity; UpdateExcipients calls it to get the object whose Open turns an
		/// IchM32P node group into a drug product.
		/// </summary>
		[Dependency]
		public Func<IM32PDrugProduct> M32PDrugProductInstance { get; set; }

		/// <summary>
		/// Update Excipent metadata ExcipientFolderName.
		/// </summary>
		/// <param name="nodeGroup">M3S2P</param>
		/// <param name="newExcipients">The exci entity.</param>
		public void UpdateExcipientFolders(INodeGroup nodeGroup, IExcipient[] newExcipients)
		{
			// Every excipient is tested against every IchM32P4 group below nodeGroup, and the
			// group list is fetched again for each excipient.
			foreach (IExcipient excipient in newExcipients)
			{
				foreach (INodeGroup M32P4NodeGroup in nodeGroup.GetNodeGroups(new string[] { _templateNodeId.IchM32P4 }))
				{
					MetaDataCollection metaDataCollection = M32P4NodeGroup.Properties as MetaDataCollection;
					if (metaDataCollection != null)
					{
						MetaData oexce = metaDataCollection.GetMetaData(_metadataVariable.Excipient) as MetaData;
						MetaData onewExcipient = metaDataCollection.GetMetaData(_metadataVariable.ExcipientMetadataFolderName) as MetaData;

						string oldFolderName = null;
						// A group without the folder-name metadata counts as having an empty old
						// folder name, but nothing is written to it below.
						if (onewExcipient != null)
							oldFolderName = onewExcipient.Value;
						else
							oldFolderName = string.Empty;

						// A group matches when it has no excipient metadata and the excipient's
						// name is null, or when the stored excipient name equals the excipient's
						// name under StringHelper.Equals.
						if ((oexce == null && excipient.Name == null)
							|| (oexce != null && StringHelper.Equals(excipient.Name, oexce.Value, true, true, true)))
						{
							if (!StringHelper.Equals(excipient.FolderName, oldFolderName, true, true, true))
							{
								if (onewExcipient != null)
								{
									onewExcipient.Value = excipient.FolderName;
									// The metadata entry and then its node group are saved, only
									// when the folder name actually changed.
									onewExcipient.UpdateDb();
									M32P4NodeGroup.UpdateDb();
								}
							}
						}
					}
				}
			}

		}

		/// <summary>
		/// Gets the missed excipients.
		/// </summary>
		/// <param name="oldExcipients">Old excipient data array.</param>
		/// <param name="newExcipients">New excipient data array.</param>
		/// <returns>Missed excipient object array.</returns>
		public IExcipient[] GetMissedExcipients(IExcipient[] oldExcipients, IExcipient[] newExcipients)
		{
			ArrayList missedExcipients = new ArrayList();
			// With no old excipients, every new excipient with a non-empty name counts as missed.
			if (oldExcipients == null || oldExcipients.Length == 0)
			{
				if (newExcipients != null)
				{
					foreach (IExcipient newExcipient in newExcipients)
					{
						string name = newExcipient.Name;
						if (!StringHelper.IsNullOrEmpty(name, true))
							missedExcipients.Add(newExcipient);
					}
				}
			}
			else
			{
				// Distinct non-empty old names; ArrayList.Contains uses ordinary string equality,
				// so this match is exact and case-sensitive.
				ArrayList objs = new ArrayList();
				foreach (IExcipient oldExcipient in oldExcipients)
				{
					string name = oldExcipient.Name;
					if (!StringHelper.IsNullOrEmpty(name, true))
					{
						if (!objs.Contains(name))
						{
							objs.Add(name);
						}
					}
				}
				if (newExcipients != null)
				{
					// Example: old names A and B with new names B, C and an empty one give just C;
					// a new name listed twice is returned twice, and a null newExcipients gives an
					// empty array.
					foreach (IExcipient newExcipient in newExcipients)
					{
						string name = newExcipient.Name;
						if (!StringHelper.IsNullOrEmpty(name, true))
						{
							if (!objs.Contains(name))
							{
								missedExcipients.Add(newExcipient);
							}
						}
					}
				}
			}
			return (IExcipient[])missedExcipients.ToArray(typeof(IExcipient));
		}

		/// <summary>
		/// Matches an IchM32P group to the product by its product, manufacturer, substance, dosage
		/// form and dosage strength metadata; a missing entry reads as null.
		/// </summary>
		private void UpdateExcipients(IProduct product, IExcipient[] excipients, INodeGroup ichNodeGroup)
		{
			INodeGroup[] m32p = ichNodeGroup.GetNodeGroups(new string[] { _templateNodeId.IchM32P });
			foreach (INodeGroup one in m32p)
			{
				MetaDataCollection metaDataCollection = one.Properties as MetaDataCollection;
				if (metaDataCollection != null)
				{
					string productName = metaDataCollection.GetMetaDataValue(_metadataVariable.Product, null);
					string manufacturer = metaDataCollection.GetMetaDataValue(_metadataVariable.Manufacturer, null);
					string substance = metaDataCollection.GetMetaDataValue(_metadataVariable.Substance, null);
					string dosageForm = metaDataCollection.GetMetaDataValue(_metadataVariable.DosageForm, null);
					string dosageStrength = metaDataCollection.GetMetaDataValue(_metadataVariable.DosageStrength, null);
					if (StringHelper.Equals(product.Name, productName, true, false, false)
						&& StringHelper.Equals(product.Manufacturer, manufacturer, true, false, false)
						&& StringHelper.Equals(product.Substance, substance, true, false, false)
						&& StringHelper.Equals(product.DosageForm, dosageForm, true, false, false)
						&& StringHelper.Equals(product.DosageStrength, dosageStrength, true, false, false))
					{
						IM32PDrugProduct m32pDrugProduct = M32PDrugProductInstance().Open(one) as IM32PDrugProduct;
						// The null-conditional call skips groups whose opened object is not an
						// IM32PDrugProduct.
						m32pDrugProduct?.CreateExcipients(excipients);
					}
				}
			}
		}

		/// <summary>
		/// Check the folder is the control folder of the exciptent.
		/// </summary>
		/// <param name="folder">The current editing folder.</param>
		/// <param name="htProduct">Product data in session.</param>
		/// <param name="excipientName">Name of excipient.</param>
		/// <returns>bool.</returns>
		public bool IsControlOfExcipient(IFolderObject folder, Hashtable htProduct, string excipientName)
		{
			IMetaData[] ns = folder.NodeGroup.RecursiveProperties;
			// Absent or null product, dosage and manufacturer values become the text [NULL], while
			// the excipient value stays null when its metadata value is null; when several entries
			// share a name, the last one read wins.
			string product = "[NULL]", DF = "[NULL]", DS = "[NULL]", MF = "[NULL]", excipient = "[NULL]", ProductDFDS;

			// A folder with no metadata at all is never a control folder.
			if (ns.Length == 0)
			{
				return false;
			}
			foreach (IMetaData n in ns)
			{
				if (n.Name == _metadataVariable.Product)
				{
					product = n.Value == null ? "[NULL]" : n.Value;
				}
				if (n.Name == _metadataVariable.DosageForm)
				{
					DF = n.Value == null ? "[NULL]" : n.Value;
				}
				if (n.Name == _metadataVariable.DosageStrength)
				{
					DS = n.Value == null ? "[NULL]" : n.Value;
				}
				if (n.Name == _metadataVariable.Manufacturer)
				{
					MF = n.Value == null ? "[NULL]" : n.Value;
				}
				if (n.Name == _metadataVariable.Excipient)
				{
					excipient = n.Value;
				}
			}
			// Dosage form and strength are joined with a space before comparing, so Tablet and 10
			// mg become Tablet 10 mg on both sides.
			ProductDFDS = DF + " " + DS;
			// htProduct must hold non-null values under the product, dosage form, dosage strength
			// and manufacturer keys, since each is read with ToString.
			string htProductDosage = htProduct[_metadataVariable.DosageForm].ToString() + " " + htProduct[_metadataVariable.DosageStrength].ToString();
			return StringHelper.Equals(htProduct[_metadataVariable.Product].ToString(), product, true, true, true)
				&& StringHelper.Equals(htProductDosage, ProductDFDS, true, true, true)
				&& StringHelper.Equals(htProduct[_metadataVariable.Manufacturer].ToString(), MF, true, true, true)
				&& StringHelper.Equals(excipientName, excipient, true, true, true);
		}

		public Excipient()
		{
		}

		public Excipient(string name)
			:this(name, null)
		{
		}

		public Excipient(string name, string folderName)
		{
			// A null folder name is stored as an empty string; Product stays null unless the
			// three-argument constructor sets it.
			if (folderName == null)
				folderName = string.Empty;
			Name = name;
			FolderName = folderName;
		}

		public Excipient(string name, string folderName, string productName)
		{
			if (folderName == null)
				folderName = string.Empty;
			Name = name;
			FolderName = folderName;
			Product = productName;
		}
	}
}
