/*
 * MyReviewPad flattens an IMyReview into plain fields and formats its sub-item as four digits. It
 * also carries comments, application and submission IDs and a LeafNode. PadTreeNode extends
 * LeafNode with a tooltip, an arbitrary tag, and a child list whose presence depends on whether
 * the node is a leaf.
 */
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using System.Collections.Generic;
using System;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    public class MyReviewPad
        {
            public MyReviewPad(){}
            public MyReviewPad(IMyReview myReview) 
            {
                ID = myReview.ID;
                NodeKey = myReview.NodeKey;
                ItemName = myReview.ItemName;
                // Converts to an integer and pads to four digits: "7" gives "0007" and 12345 stays
                // "12345". A null value gives "0000", and text that is not an integer throws.
                SubItem = Convert.ToInt32(myReview.SubItem).ToString("0000");
                Title = myReview.Title;
                ProductKey = myReview.ProductKey;
            }
            public long ID {get;set;}
            public long NodeKey {get;set;}
            public string ItemName {get;set;}
            public string SubItem {get;set;}
            public string Title {get;set;}
            public long ProductKey {get;set;}
            public string Comments {get;set;}
            public long ApplicationId {get;set;}
            public long SubmissionId {get;set;}
            public LeafNode Leaf {get;set;}
        }

    public class PadTreeNode : LeafNode
        {
            public PadTreeNode()
            {
                // Always creates an empty child list. IsLeaf is left at whatever LeafNode sets.
                Children = new List<Core.Models.ModelBase>();
                // Copies the value Name holds at construction. Later changes to Name do not update
                // Tooltip.
                Tooltip = Name;
            }
            public PadTreeNode(bool isLeaf)
            {
                // A leaf gets a null Children, not an empty list, so code that walks Children must
                // check for null on leaves.
                Children = isLeaf ? null : new List<Core.Models.ModelBase>();
                IsLeaf = isLeaf;
                Tooltip = Name;
            }
            public string Tooltip {get;set;}
            public object Tag {get;set;}
        }
}
