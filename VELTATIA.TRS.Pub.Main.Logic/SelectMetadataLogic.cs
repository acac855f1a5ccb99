/*
 * Turns a publication's ICH metadata entries into typed metadata collections, with one loader per
 * kind: novel excipient, indication, product, substance and excipient. Each loader keeps the
 * entries whose name matches its kind, orders them, reads named metadata items from each entry and
 * wraps every item through FormatMetadata, which puts placeholder text in place of missing or
 * blank values. LoadExcipient also calls LoadProduct, so its result carries products as well. The
 * two private variable objects supply the names used for all matching.
 */
using System.Linq;
using System.Collections.Generic;
using VELTATIA.TRS.Pub.Region.Core.Base.Logic;
using baseObj = VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Pub.Main.Interface;
using ichInterfaces = VELTATIA.TRS.Pub.ICH.Base.Interface;
using ichLogic = VELTATIA.TRS.Pub.ICH.Base.Logic;
using commonInterfaces = VELTATIA.TRS.Common.Core.Interface;
using commonDataModel = VELTATIA.TRS.Common.Data.Domain;
using utilityHelper = VELTATIA.TRS.Common.Utility.Helper;
using pubInterface = VELTATIA.TRS.Pub.Main.Interface;

namespace VELTATIA.TRS.Pub.Main.Logic
{
	public class SelectMetadataLogic : ISelectMetadataLogic
	{
		#region ISelectMetadataLogic Interface Implementation

		public ichLogic.MetaDataCollection LoadNovelExcipient(commonInterfaces.IPublication pub)
		{
			var novelExcipients = new List<ichLogic.PubNovelMD>();

			// Output order follows SortOrder, and a publication with no matching entries yields an
			// empty list rather than null.
			foreach (var ent in pub.IchMetaDataEntries.Cast<commonInterfaces.IMetaDataEntry>().Where(m => m.Name == _metadataEntryVariable.NovelExcipient).OrderBy(m => m.SortOrder))
			{
				// SingleOrDefault gives null when the item is absent, and an item is still added
				// with "[NULL]". It throws if an entry holds two items with this name.
				var meta = ent.MetaDataCollection.SingleOrDefault(m => m.Name == _metadataVariable.NovelExcipient);
				var novId = new ichLogic.PubNovelMD();

				novId.Novel = FormatMetadata(meta);

				novelExcipients.Add(novId);
			}

			return new ichLogic.MetaDataCollection { Novels = novelExcipients };
		}

		public ichLogic.MetaDataCollection LoadIndication(commonInterfaces.IPublication pub)
		{
			var indications = new List<ichLogic.PubIndicationMD>();

			// Same pattern as LoadNovelExcipient: one result per matching entry, including entries
			// whose value is missing.
			foreach (var ent in pub.IchMetaDataEntries.Cast<commonInterfaces.IMetaDataEntry>().Where(m => m.Name == _metadataEntryVariable.Indication).OrderBy(m => m.SortOrder))
			{
				var meta = ent.MetaDataCollection.SingleOrDefault(m => m.Name == _metadataVariable.Indication);
				var hist = new ichLogic.PubIndicationMD();

				hist.Indication = FormatMetadata(meta);

				indications.Add(hist);
			}

			return new ichLogic.MetaDataCollection { Indications = indications };
		}

		public ichLogic.MetaDataCollection LoadProduct(commonInterfaces.IPublication pub)
		{
			var products = new List<ichLogic.PubProductMD>();

			foreach (var ent in pub.IchMetaDataEntries.Cast<commonInterfaces.IMetaDataEntry>().Where(m => m.Name == _metadataEntryVariable.Product).OrderBy(m => m.SortOrder))
			{
				// Each of the four lookups may be null on its own, and the product is still added,
				// with "[NULL]" in each missing field.
				var pMeta = ent.MetaDataCollection.SingleOrDefault(m => m.Name == _metadataVariable.Product);
				var dfMeta = ent.MetaDataCollection.SingleOrDefault(m => m.Name == _metadataVariable.DosageForm);
				var dsMeta = ent.MetaDataCollection.SingleOrDefault(m => m.Name == _metadataVariable.DosageStrength);
				var mfMeta = ent.MetaDataCollection.SingleOrDefault(m => m.Name == _metadataVariable.Manufacturer);
				var product = new ichLogic.PubProductMD();

				product.Product = FormatMetadata(pMeta);
				// Without a product item the wrapper has no source metadata, so the entry's ID and
				// parent key are set on it directly.
				if (pMeta == null)
				{
					product.Product.EntryKey = ent.ID.ToString();
					product.Product.ParentEntryKey = ent.DataModel.Parententrykey.ToString();
				}
				product.DosageForm = FormatMetadata(dfMeta);
				product.DosageStrength = FormatMetadata(dsMeta);
				product.Manufacturer = FormatMetadata(mfMeta);


				products.Add(product);
			}

			return new ichLogic.MetaDataCollection { Products = products };
		}



		public ichLogic.MetaDataCollection LoadSubstance(commonInterfaces.IPublication pub)
		{
			var substances = new List<ichLogic.PubSubstanceMD>();

			foreach (var ent in pub.IchMetaDataEntries.Cast<commonInterfaces.IMetaDataEntry>().Where(m => m.Name == _metadataEntryVariable.Substance).OrderBy(m => m.SortOrder))
			{
				var sub = new ichLogic.PubSubstanceMD();
				var sMeta = ent.MetaDataCollection.SingleOrDefault(m => m.Name == _metadataVariable.Substance);
				var mfMeta = ent.MetaDataCollection.SingleOrDefault(m => m.Name == _metadataVariable.Manufacturer);

				// Unlike products, a substance entry lacking either value is dropped, so this list
				// can be shorter than the matching entries.
				if (sMeta != null && mfMeta != null)
				{
					sub.Substance = FormatMetadata(sMeta);
					sub.Manufacturer = FormatMetadata(mfMeta);

					substances.Add(sub);
				}
			}

			return new ichLogic.MetaDataCollection { Substances = substances };
		}

		public ichLogic.MetaDataCollection LoadExcipient(commonInterfaces.IPublication pub)
		{
			var excipients = new List<ichLogic.PubExcipientMD>();

			var pubExcipients = pub.IchMetaDataEntries.Where(m => m.Name == _metadataEntryVariable.Excipient).ToList();
			commonInterfaces.IPublicationMetaData exSingle;
			ichLogic.PubExcipientMD exc;
			// Sorting by parent entry ID first groups excipients under their parent, and SortOrder
			// then orders them within each group.
			foreach (var ent in pubExcipients.OrderBy(m1 => m1.ParentEntry.ID).ThenBy(m2 => m2.SortOrder))
			{
				exSingle = ent.MetaDataCollection.SingleOrDefault(m => m.Name == _metadataVariable.Excipient);
				// Entries without an excipient item are skipped rather than shown as "[NULL]".
				if (exSingle != null)
				{
					exc = new ichLogic.PubExcipientMD();
					exc.Excipient = FormatMetadata(exSingle);
					excipients.Add(exc);
				}

			}

			// LoadProduct scans the publication's entries a second time to fill Products.
			return new ichLogic.MetaDataCollection { Excipients = excipients, Products = LoadProduct(pub).Products };
		}


		public commonInterfaces.IMetaDataEntry FindMetdataEntry(commonInterfaces.IPublication pub, long entryKey, long parentEntryKey)
		{
			// Both keys must match. The first such entry is returned, or null if there is none.
			return pub.IchMetaDataEntries.FirstOrDefault(x => x.DataModel.Metadataentrykey == entryKey && x.DataModel.Parententrykey == parentEntryKey);
		}
		#endregion

		#region Private Properties

		/// <summary>
		/// Hold the entry names and metadata item names that the loaders compare against.
		/// </summary>
		private readonly commonInterfaces.IMetadataEntryVariable _metadataEntryVariable = new MetadataEntryVariable();
		private ichInterfaces.IMetadataVariable _metadataVariable = new ichLogic.MetadataVariable();
		#endregion

		#region Private Methods
		/// <summary>
		/// Null input gives "[NULL]", a value that StringHelper judges empty gives "[Empty]", and
		/// any other value, such as "Tablet", is kept. The null check comes first, so a missing
		/// item never shows "[Empty]".
		/// </summary>
		private ichLogic.MetaDataObject FormatMetadata(commonInterfaces.IPublicationMetaData mdProduct)
		{
			ichLogic.MetaDataObject output = new ichLogic.MetaDataObject(mdProduct);

			string val = string.Empty;

			if (mdProduct == null)
			{
				val = "[NULL]";
			}
			else
			{
				val = mdProduct.Value;
			}
			if (utilityHelper.StringHelper.IsNullOrEmpty(val, true))
			{
				val = "[Empty]";
			}
			output.Value = val;

			return output;
		}

		#endregion
	}


}
