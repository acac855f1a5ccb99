/*
 * Converts an array of notification turn-off alert settings to and from XML, storing each as a
 * Setting element with Type, Text and Value children under one Settings element.
 */
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.Common.Core.Interface;
using System;
using System.Collections.Generic;
using System.Xml;

namespace VELTATIA.TRS.API.Core.Business
{
    public class TurnOffAlertSetting : IXmlConvertable, IDisposable
    {
        public NotificationTurnOffAlertModel[] Settings { get; set; }

        public TurnOffAlertSetting()
        {
        }

        /// <summary>
        /// Every child of the element is read as one setting. A missing Type, Text or Value child,
        /// or a Value that is not a boolean string, makes the whole call throw, since nothing here
        /// catches. The result is a new instance, and this one is unchanged.
        /// </summary>
        public object FromXmlElement(XmlElement element)
        {
            TurnOffAlertSetting turnOffAlertSetting = new TurnOffAlertSetting();
            List<NotificationTurnOffAlertModel> settingList = new List<NotificationTurnOffAlertModel>();

            foreach (XmlNode settingNode in element.ChildNodes)
            {
                NotificationTurnOffAlertModel notificationTurnOffAlertModel = new NotificationTurnOffAlertModel();
                notificationTurnOffAlertModel.Type = settingNode.SelectSingleNode("Type").InnerText;
                notificationTurnOffAlertModel.Text = settingNode.SelectSingleNode("Text").InnerText;
                // ToXmlElement writes Value with bool.ToString as True or False, which
                // Convert.ToBoolean reads back.
                notificationTurnOffAlertModel.Value = Convert.ToBoolean(settingNode.SelectSingleNode("Value").InnerText);

                settingList.Add(notificationTurnOffAlertModel);
            }

            turnOffAlertSetting.Settings = settingList.ToArray();
            return turnOffAlertSetting;
        }

        public XmlElement ToXmlElement(XmlDocument doc)
        {
            XmlElement element = doc.CreateElement("Settings");
            // Settings must be set before the call, and an empty array gives an empty Settings
            // element. The element is created by doc but not appended to it.
            foreach (NotificationTurnOffAlertModel setting in Settings)
            {
                XmlElement settingNode = doc.CreateElement("Setting");

                XmlElement typeNode = doc.CreateElement("Type");
                typeNode.InnerText = setting.Type;
                settingNode.AppendChild(typeNode);

                typeNode = doc.CreateElement("Text");
                typeNode.InnerText = setting.Text;
                settingNode.AppendChild(typeNode);

                typeNode = doc.CreateElement("Value");
                typeNode.InnerText = setting.Value.ToString();
                settingNode.AppendChild(typeNode);

                element.AppendChild(settingNode);
            }
            return element;
        }

        public void Dispose()
        {
            Settings = null;
        }
    }
}
