/*
 * Converts widget settings to and from XML: FromXmlElement builds a new WidgetSettings from an
 * element's children, and ToXmlElement writes Settings as a Widgets element of Widget children.
 * Name, Title and Order are always written. MaximumRecords, Colors and GeneralData are written
 * only when set and are read as optional.
 */
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.Common.PDF.Interface;
using VELTATIA.TRS.Common.PDF.Logic;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VELTATIA.TRS.API.Core.Business
{
	public class WidgetSettings : Common.Core.Interface.IXmlConvertable, IDisposable
	{
		public WidgetSettingModel[] Settings { get; set; }

		public WidgetSettings()
		{
		}

		/// <summary>
		/// Returns a new instance and leaves this one unchanged; a child lacking Name, Title or
		/// Order throws NullReferenceException, and a non-numeric Order throws FormatException.
		/// </summary>
		public object FromXmlElement(System.Xml.XmlElement element)
		{
			WidgetSettings settings = new WidgetSettings();
			var lstSetting = new List<WidgetSettingModel>();
			WidgetSettingModel widgetSetting;
			foreach (System.Xml.XmlNode node in element.ChildNodes)
			{
				widgetSetting = new WidgetSettingModel();
				widgetSetting.Name = node.SelectSingleNode("Name").InnerText;
				widgetSetting.Title = node.SelectSingleNode("Title").InnerText;
				widgetSetting.Order = Convert.ToInt32(node.SelectSingleNode("Order").InnerText);
				// A missing or non-numeric MaximumRecords yields 0, which ToXmlElement then omits.
				int.TryParse(node.SelectSingleNode("MaximumRecords")?.InnerText, out int maxRecord);
				widgetSetting.MaximumRecords = maxRecord;
				var colors = node.SelectSingleNode("Colors");
				if (colors != null)
					widgetSetting.Colors = colors?.InnerText;
				var generalData = node.SelectSingleNode("GeneralData");
				// A missing GeneralData leaves the property null.
				widgetSetting.GeneralData = generalData?.InnerText;
				lstSetting.Add(widgetSetting);
			}
			settings.Settings = lstSetting.ToArray();
			return settings;
		}

		public System.Xml.XmlElement ToXmlElement(System.Xml.XmlDocument doc)
		{
			System.Xml.XmlElement element = doc.CreateElement("Widgets");
			System.Xml.XmlElement elementChild;
			// Null or empty Settings gives an empty Widgets element.
			if (Settings != null && Settings.Any())
			{
				foreach (WidgetSettingModel item in Settings)
				{
					System.Xml.XmlElement node = doc.CreateElement("Widget");
					elementChild = doc.CreateElement("Name");
					elementChild.InnerText = item.Name;
					node.AppendChild(elementChild);
					elementChild = doc.CreateElement("Title");
					elementChild.InnerText = item.Title;
					node.AppendChild(elementChild);
					elementChild = doc.CreateElement("Order");
					elementChild.InnerText = item.Order.ToString();
					node.AppendChild(elementChild);
					node.AppendChild(elementChild);
					// Zero or negative values are not written, so -5 saved and read back becomes
					// 0.
					if (item.MaximumRecords > 0)
					{
						elementChild = doc.CreateElement("MaximumRecords");
						elementChild.InnerText = item.MaximumRecords.ToString();
						node.AppendChild(elementChild);
					}
					// An empty Colors or GeneralData is omitted and reads back as null.
					if (!string.IsNullOrEmpty(item.Colors))
					{
						elementChild = doc.CreateElement("Colors");
						elementChild.InnerText = item.Colors.ToString();
						node.AppendChild(elementChild);
					}
					if (!string.IsNullOrEmpty(item.GeneralData))
					{
						elementChild = doc.CreateElement("GeneralData");
						elementChild.InnerText = item.GeneralData.ToString();
						node.AppendChild(elementChild);
					}
					element.AppendChild(node);
				}

			}
			return element;
		}

		public void Dispose()
		{
			// Clearing Settings makes a later ToXmlElement produce an empty Widgets element.
			Settings = null;
		}
	}
}
