/*
 * Converts the user's recent and pinned dossier lists to and from an XML settings element.
 * ToXmlElement writes a DossiersWidgets root with a RecentDossiers child and a PinDossiers child.
 * Each holds one entry per dossier with product id, application key and a date in the invariant
 * culture. Reading goes from FromXmlElement through GetDossiers to the two list parsers. They fill
 * this instance's Dossiers, which is then handed to a new setting that is returned. Parse errors
 * are logged and swallowed, so a failed list keeps its earlier value.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml;
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.Common.Core.Interface;
using log4net;
using Newtonsoft.Json;

namespace VELTATIA.TRS.API.Core.Business
{
    public class DossiersWidgetSetting : IXmlConvertable, IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public DossiersWidgetModel DossiersWidget { get; set; }
        /// <summary>
        /// Set at construction so the parsers can assign into it straight away. ToXmlElement also
        /// enumerates both of its lists, which must not be null there.
        /// </summary>
        public DossiersModel Dossiers { get; set; } = new DossiersModel();

        public DossiersWidgetSetting()
        {
        }

        /// <summary>
        /// The returned setting shares this instance's Dossiers object rather than a copy, so later
        /// changes made through either one are seen by both.
        /// </summary>
        public object FromXmlElement(XmlElement element)
        {
            DossiersWidgetSetting dossierWidgetSetting = new DossiersWidgetSetting();
            List<RecentDossiersModel> listRecentDossiers = new List<RecentDossiersModel>();
            List<PinDossiersModel> listPinDossiers = new List<PinDossiersModel>();

            try
            {
                GetDossiers(element);

                dossierWidgetSetting.Dossiers = Dossiers;
            }
            catch (Exception ex)
            {
                Log.Error("FromXmlElement thrown error", ex);
            }

            return dossierWidgetSetting;
        }

        /// <summary>
        /// Dates are written with the invariant culture's default "G" format, which ParseStoredDate
        /// reads back first. Reading relies on RecentDossiers coming before PinDossiers, the order
        /// written here.
        /// </summary>
        public XmlElement ToXmlElement(XmlDocument doc)
        {
            XmlElement root = doc.CreateElement("DossiersWidgets");

            XmlElement recentElements = doc.CreateElement("RecentDossiers");
            foreach (RecentDossiersModel item in Dossiers.RecentDossiers)
            {
                XmlElement recentElement = doc.CreateElement("RecentDossier");

                XmlElement element = doc.CreateElement("ProductId");
                element.InnerText = item.ProductId.ToString();
                recentElement.AppendChild(element);

                element = doc.CreateElement("ApplicationKey");
                element.InnerText = item.ApplicationKey.ToString();
                recentElement.AppendChild(element);

                element = doc.CreateElement("RecentDate");
                element.InnerText = item.RecentDate.ToString(CultureInfo.InvariantCulture);
                recentElement.AppendChild(element);

                recentElements.AppendChild(recentElement);
            }

            root.AppendChild(recentElements);

            XmlElement pinElements = doc.CreateElement("PinDossiers");
            foreach (PinDossiersModel item in Dossiers.PinDossiers)
            {
                XmlElement pinElement = doc.CreateElement("PinDossier");

                XmlElement element = doc.CreateElement("ProductId");
                element.InnerText = item.ProductId.ToString();
                pinElement.AppendChild(element);

                element = doc.CreateElement("ApplicationKey");
                element.InnerText = item.ApplicationKey.ToString();
                pinElement.AppendChild(element);

                element = doc.CreateElement("PinDate");
                element.InnerText = item.PinDate.ToString(CultureInfo.InvariantCulture);
                pinElement.AppendChild(element);

                pinElements.AppendChild(pinElement);
            }

            root.AppendChild(pinElements);

            return root;
        }

        /// <summary>
        /// Reads the children by position, not by name: the first must be the recent list and the
        /// second the pinned list. If there is no second child, ChildNodes[1] is null, so the pin
        /// parser fails, logs, and leaves the pinned list unchanged.
        /// </summary>
        public void GetDossiers(XmlElement element)
        {
            DossiersWidgetSetting dossierWidgetSetting = new DossiersWidgetSetting();

            try
            {
                GetListRecentDossiers(element.ChildNodes[0]);
                GetListPinDossiers(element.ChildNodes[1]);
            }
            catch (Exception e)
            {
                Log.Error("GetDossiers thrown error", e);
            }
        }

        /// <summary>
        /// Reads ProductId, ApplicationKey and RecentDate from each child, removes duplicates as
        /// the model's equality defines them, and sorts newest first. A missing field or a
        /// non-numeric id throws and abandons the whole list; the error is logged and
        /// Dossiers.RecentDossiers keeps its earlier value.
        /// </summary>
        public void GetListRecentDossiers(XmlNode element)
        {
            DossiersWidgetSetting dossierWidgetSetting = new DossiersWidgetSetting();
            List<RecentDossiersModel> recentDossiers = new List<RecentDossiersModel>();

            try
            {
                foreach (XmlNode item in element.ChildNodes)
                {
                    RecentDossiersModel recent = new RecentDossiersModel();

                    recent.ProductId = Convert.ToInt32(item.SelectSingleNode("ProductId").InnerText);
                    recent.ApplicationKey = Convert.ToInt32(item.SelectSingleNode("ApplicationKey").InnerText);
                    recent.RecentDate = ParseStoredDate(item.SelectSingleNode("RecentDate").InnerText);

                    recentDossiers.Add(recent);
                }

                if (recentDossiers != null && recentDossiers.Count > 0)
                {
                    recentDossiers = recentDossiers.Distinct()
                        .OrderByDescending(o => o.RecentDate).ToList();
                }

                Dossiers.RecentDossiers = recentDossiers;
            }
            catch (Exception e)
            {
                Log.Error("GetListRecentDossiers thrown error", e);
            }
        }

        /// <summary>
        /// Works like the recent-list parser, for pinned entries ordered newest PinDate first. One
        /// bad entry discards the whole pinned list and leaves the earlier one in place.
        /// </summary>
        public void GetListPinDossiers(XmlNode element)
        {
            DossiersWidgetSetting dossierWidgetSetting = new DossiersWidgetSetting();
            List<PinDossiersModel> pinDossiers = new List<PinDossiersModel>();

            try
            {
                foreach (XmlNode item in element.ChildNodes)
                {
                    PinDossiersModel pins = new PinDossiersModel();

                    pins.ProductId = Convert.ToInt32(item.SelectSingleNode("ProductId").InnerText);
                    pins.ApplicationKey = Convert.ToInt32(item.SelectSingleNode("ApplicationKey").InnerText);
                    pins.PinDate = ParseStoredDate(item.SelectSingleNode("PinDate").InnerText);

                    pinDossiers.Add(pins);
                }

                if (pinDossiers != null && pinDossiers.Count > 0)
                {
                    pinDossiers = pinDossiers.Distinct()
                        .OrderByDescending(o => o.PinDate).ToList();
                }

                Dossiers.PinDossiers = pinDossiers;
            }
            catch (Exception e)
            {
                Log.Error("GetListPinDossiers thrown error", e);
            }
        }

        /// <summary>
        /// First tries the exact invariant "G" pattern (month/day/year then hours:minutes:seconds),
        /// which is what ToXmlElement writes. Other text falls back to Convert.ToDateTime in the
        /// current culture, which throws on text it can't parse and so fails the whole list.
        /// </summary>
        private static DateTime ParseStoredDate(string text)
        {
            DateTime value;
            if (DateTime.TryParseExact(text, "G", CultureInfo.InvariantCulture, DateTimeStyles.None, out value))
            {
                return value;
            }

            return Convert.ToDateTime(text);
        }

        /// <summary>
        /// Holds no resources, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
