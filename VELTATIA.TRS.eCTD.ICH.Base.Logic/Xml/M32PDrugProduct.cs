/*
 * Reads the excipient list of an m3-2-p-drug-product XML element from its
 * m3-2-p-4-control-of-excipients children. The first child without an excipient attribute yields
 * one entry with no id. Each attributed child yields one entry per distinct attribute value. When
 * an href handler is supplied, an entry's folder name is the path segment after the product's
 * control-of-excipients path in the href of that child's first leaf.
 */
using VELTATIA.TRS.Common.ICH.Base.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using System;
using System.Collections.Generic;
using System.Xml;
using log4net;
using System.Reflection;
using Unity;
using log4net.Repository.Hierarchy;
namespace VELTATIA.TRS.eCTD.ICH.Base.Logic.Xml
{
    public class M32PDrugProduct : VELTATIA.TRS.eCTD.ICH.Base.Interface.Xml.IM32PDrugProduct
    {
        private readonly XmlElement _element = null;
        private readonly string _productFolderName = null;
        private readonly Func<XmlElement, string> _getFirstLeafHrefHandler = null;

        private static readonly ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <param name="element"></param>
        /// <param name="productFolderName"></param>
        /// <param name="getFirstLeafHrefHandler"> Resolve file names for multi-component products</param>
        public M32PDrugProduct(XmlElement element, string productFolderName, Func<XmlElement, string> getFirstLeafHrefHandler)
        {
            // The handler may be null, in which case every folder name stays null or empty.
            this._element = element;
            this._productFolderName = productFolderName;
            this._getFirstLeafHrefHandler = getFirstLeafHrefHandler;
        }

        [Dependency]
        public Func<string, string, IExcipient> CreateExcipient { get; set; }

        [Dependency]
        public Func<IExcipient> CreateExcipientNoParam { get; set; }

        /// <summary>
        /// Gets the excipients.
        /// </summary>
        /// <returns></returns>
        public IExcipient[] Excipients
        {
            get
            {
                List<string> ids = new List<string>();
                List<IExcipient> list = new List<IExcipient>();

                //m3-2-p-4-control-of-excipients not excipient
                var mp = this._element.SelectSingleNode("m3-2-p-4-control-of-excipients[not(@excipient)]") as XmlElement;
                // Only the first unattributed child is used. Its id stays null, which no attribute
                // value can equal after the empty-string substitution, so later entries never
                // merge into it.
                if (mp != null)
                {
                    string id = null;
                    string folderName = null;

                    //Resolve file names for multi-component products
                    if (this._getFirstLeafHrefHandler != null)
                    {
                        var childLeafHref = this._getFirstLeafHrefHandler(mp);
                        folderName = this.GetFolderNameByHref(childLeafHref, this._productFolderName);
                    }

                    IExcipient excipient = CreateExcipientNoParam();
                    // Folder name is forced to empty rather than null for this entry.
                    excipient.FolderName = folderName != null ? folderName : string.Empty;
                    ids.Add(id);
                    list.Add(excipient);
                }

                XmlNodeList nodes = this._element.SelectNodes("m3-2-p-4-control-of-excipients/@excipient");
                foreach (XmlNode node in nodes)
                {
                    if (!(node is XmlAttribute)) continue;

                    XmlAttribute attribute = (XmlAttribute)node;
                    var id = attribute.Value;
                    if (id == null) id = string.Empty;
                    string folderName = null;
                    //Resolve file names for multi-component products
                    if (this._getFirstLeafHrefHandler != null)
                    {
                        var childLeafHref = this._getFirstLeafHrefHandler((node as XmlAttribute).OwnerElement);
                        folderName = this.GetFolderNameByHref(childLeafHref, this._productFolderName);
                    }
                    IExcipient excipient = CreateExcipient(id, folderName);
                    // A duplicate id keeps the first entry's position. That entry is swapped for
                    // the new one only when it has no folder name and the new one has, so [x (no
                    // folder)] followed by x in "c1" becomes [x ("c1")].
                    var index = ids.IndexOf(id);

                    if (index >= 0)
                    {
                        IExcipient item = list[index];
                        if (StringHelper.IsNullOrEmpty(item.FolderName, true) && !StringHelper.IsNullOrEmpty(excipient.FolderName, true))
                        {
                            list.Remove(item);
                            list.Insert(index, excipient);
                        }
                    }
                    else
                    {
                        ids.Add(id);
                        list.Add(excipient);
                    }
                }
                return list.ToArray();
            }
        }


        public virtual bool IsValid
        {
            get
            {
                // Validity only checks that an element is present and named m3-2-p-drug-product;
                // children are not inspected.
                if (this._element != null && this._element.Name == "m3-2-p-drug-product")
                {
                    return true;
                }
                return false;
            }
        }


        #region private

        /// <summary>
        /// Gets the name of the folder by href.
        /// </summary>
        /// <param name="href">The href.</param>
        /// <param name="productFolderName">Name of the product folder.</param>
        /// <returns></returns>
        private string GetFolderNameByHref(string href, string productFolderName)
        {
            // Example: product folder "p1" and href
            // "m3/32-body-data/32p-drug-prod/p1/32p4-contr-excip/c1/f.pdf" leave "c1/f.pdf" after
            // the prefix. Splitting gives ["c1","f.pdf"], so "c1" is returned. A file directly
            // under the prefix gives one segment and null, as does a missing href, product folder
            // name or prefix.
            if (StringHelper.IsNullOrEmpty(href, true) || StringHelper.IsNullOrEmpty(productFolderName, true)) return null;

            string ex1 = string.Format(@"{0}/{1}/{2}/", "m3/32-body-data/32p-drug-prod", productFolderName, "32p4-contr-excip");

            string[] ret = new string[] { ex1 };
            string rootFolderPathfound = string.Empty;
            int poIndex = -1;

            // The loop stops at the first candidate prefix found in the href; only one candidate
            // exists.
            foreach (string str in ret)
            {
                poIndex = href.IndexOf(str);
                if (poIndex < 0) { continue; }
                rootFolderPathfound = str;
                break;
            }

            if (poIndex == -1) return null;

            poIndex = poIndex + rootFolderPathfound.Length;
            string[] hrefArr = href.Substring(poIndex).Split(new char[] { '/' });
            if (hrefArr == null || hrefArr.Length < 2) return null;
            else return hrefArr[0];
        }
        #endregion
    }
}
