/*
 * Converts dashboard tab settings between XML and an array of DashboardTabSettingModel.
 * FromXmlElement reads a container whose child nodes each carry Name, Order and IsPublic
 * attributes plus a first child element that WidgetSettings parses into the widgets. ToXmlElement
 * writes the same shape back as a Dashboards element of Dashboard children. Each parse method
 * returns a new DashboardTabSettings and leaves the current instance unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.API.Core.Business
{
    public class DashboardTabSettings : IXmlConvertable, IDisposable
    {
        public DashboardTabSettingModel[] Settings { get; set; }

        public DashboardTabSettings() { }

        /// <summary>
        /// Every child node needs Name, Order and IsPublic attributes; if one is absent, the
        /// indexer returns null and reading Value throws.
        /// </summary>
        public object FromXmlElement(XmlElement element)
        {
            DashboardTabSettings obj = new DashboardTabSettings();
            var settings = new List<DashboardTabSettingModel>();
            foreach (XmlNode dashboardNode in element.ChildNodes)
            {
                var dashboardModel = new DashboardTabSettingModel();
                dashboardModel.Name = dashboardNode.Attributes["Name"].Value.ToString();
                int order;
                // Order text that doesn't parse leaves order at 0, so "abc" gives 0.
                int.TryParse(dashboardNode.Attributes["Order"].Value, out order);
                dashboardModel.Order = order;
                bool isPublic = false;
                // Only "true" or "false" in any letter case parses; anything else leaves isPublic
                // false.
                bool.TryParse(dashboardNode.Attributes["IsPublic"].Value.ToString(), out isPublic);
                dashboardModel.IsPublic = isPublic;
                // Widgets come only from the first child, and the cast throws if that node is not
                // an element, such as a comment or text.
                XmlElement childNode = (XmlElement)dashboardNode.FirstChild;
                WidgetSettings widgetSettings = new WidgetSettings();
                widgetSettings = (WidgetSettings)widgetSettings.FromXmlElement(childNode);
                dashboardModel.Widgets = (MultiRecordsWidgetSettingModel[])widgetSettings.Settings;
                settings.Add(dashboardModel);
            }
            obj.Settings = settings.ToArray();
            return obj;
        }

        public XmlElement ToXmlElement(XmlDocument doc)
        {
            XmlElement result = doc.CreateElement("Dashboards");
            // With null or empty Settings, an empty Dashboards element is returned.
            if (Settings != null && Settings.Any())
            {
                foreach (var setting in Settings)
                {
                    XmlElement dashboardNode = doc.CreateElement("Dashboard");
                    dashboardNode.SetAttribute("Name", setting.Name);
                    dashboardNode.SetAttribute("Order", setting.Order.ToString());
                    // bool.ToString writes "True" or "False", which the bool.TryParse calls read
                    // back.
                    dashboardNode.SetAttribute("IsPublic", setting.IsPublic.ToString());
                    var ws = new WidgetSettings { Settings = setting.Widgets };
                    dashboardNode.AppendChild(ws.ToXmlElement(doc));
                    result.AppendChild(dashboardNode);
                }
            }
            return result;
        }

        /// <summary>
        /// Takes one Dashboard element itself rather than its container, and returns a one-item
        /// Settings array.
        /// </summary>
        public object FromSingleXmlElement(XmlElement element)
        {
            DashboardTabSettings obj = new DashboardTabSettings();
            var settings = new List<DashboardTabSettingModel>();
            var dashboardModel = new DashboardTabSettingModel();
            dashboardModel.Name = element.Attributes["Name"].Value.ToString();
            int order;
            int.TryParse(element.Attributes["Order"].Value, out order);
            dashboardModel.Order = order;
            bool isPublic = false;
            bool.TryParse(element.Attributes["IsPublic"].Value.ToString(), out isPublic);
            dashboardModel.IsPublic = isPublic;
            XmlElement childNode = (XmlElement)element.FirstChild;
            WidgetSettings widgetSettings = new WidgetSettings();
            widgetSettings = (WidgetSettings)widgetSettings.FromXmlElement(childNode);
            dashboardModel.Widgets = (MultiRecordsWidgetSettingModel[])widgetSettings.Settings;
            settings.Add(dashboardModel);
            obj.Settings = settings.ToArray();
            return obj;
        }

        public void Dispose()
        {
            // Dispose only drops the reference to the array.
            Settings = null;
        }
    }
}
