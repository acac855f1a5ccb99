/*
 * Captures a publication node's hybrid-publish history and turns it into a display color and a
 * bracketed label suffix. The IPubNode constructor reads the queued flag and the dates from the
 * node's history, then picks the color and label from them. The parameterless constructor leaves
 * every field at its default, with DateTime.MinValue meaning no date.
 */
using System;
using System.Drawing;

using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.Pub.Framework.Logic
{
    public class PubNodeHistoryInfo
    {
        private bool _isQueued = false;
        public bool IsQueued
        {
            get { return _isQueued; }
            set { _isQueued = value; }
        }

        private DateTime _dateLastModified = DateTime.MinValue;
        public DateTime DateLastModified
        {
            get { return _dateLastModified; }
            set { _dateLastModified = value; }
        }

        private DateTime _dateLastQueuedForHybrid = DateTime.MinValue;
        public DateTime DateLastQueuedForHybrid
        {
            get { return _dateLastQueuedForHybrid; }
            set { _dateLastQueuedForHybrid = value; }
        }

        private DateTime _datePublishedForHybrid = DateTime.MinValue;
        public DateTime DatePublishedForHybrid
        {
            get { return _datePublishedForHybrid; }
            set { _datePublishedForHybrid = value; }
        }

        public Color TextColor { get; set; }
        public string LabelText{ get; set; }

        public PubNodeHistoryInfo() { }

        public PubNodeHistoryInfo(IPubNode node)
        {
            bool publishedForHybridIsQueued;
            DateTime publishedForHybridDate;

            // The queued flag and the published date come from one out-parameter call, while the
            // last-queued and last-modified dates are read as separate properties.
            node.NodeHistory.GetPublishedForHybridInfo(out publishedForHybridIsQueued, out publishedForHybridDate);

            IsQueued = publishedForHybridIsQueued;
            DatePublishedForHybrid = publishedForHybridDate;
            DateLastQueuedForHybrid = node.NodeHistory.LastQueuedForHybridPublish;
            DateLastModified = node.NodeHistory.LastModified;

            // Starting empty means the unpublished black case shows no suffix.
            LabelText = string.Empty;

            // Queued takes precedence over every published state: a queued node is purple and
            // shows its queue date even if it was also published before.
            if (IsQueued)
            {
                TextColor = Color.Purple;
                LabelText = " [Queued On: " + DateLastQueuedForHybrid.ToString() + "]";
            }
            else
            {
                // MinValue here means never published. Example: published on the 1st and modified
                // on the 2nd gives blue, because the content changed after publishing; modified on
                // the 1st and published on the 2nd gives green. Label dates use DateTime.ToString,
                // so their format follows the current culture.
                if (DatePublishedForHybrid == DateTime.MinValue)
                {
                    TextColor = Color.Black;
                }
                else if (DateLastModified > DatePublishedForHybrid)
                {
                    TextColor = Color.Blue;
                    LabelText = " [Published On: " + DatePublishedForHybrid.ToString() + "]";
                }
                else
                {
                    TextColor = Color.Green;
                    LabelText = " [Published On: " + DatePublishedForHybrid.ToString() + "]";
                }
            }
        }
    }
}
