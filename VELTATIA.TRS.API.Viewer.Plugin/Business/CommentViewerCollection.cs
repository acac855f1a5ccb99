/*
 * Wraps CollectionBase's untyped list so CommentViewer items can be appended, read and replaced by
 * zero-based index.
 */
using System.Collections;
using System.Collections.Generic;
using VELTATIA.TRS.Viewer.Entity.DossierView;

namespace VELTATIA.TRS.API.Viewer.Plugin.Business
{
    public class CommentViewerCollection : CollectionBase
    {
        public CommentViewer this[int index]
        {
            get
            {
                return (CommentViewer)List[index];
            }

            set
            {
                List[index] = value;
            }
        }

        public int Add(CommentViewer value)
        {
            // Returns the index where the item was appended, which is the count before the call.
            return List.Add(value);
        }
    }
}
