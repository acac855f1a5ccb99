/*
 * Describes a link action: a target page, an optional named destination, a magnification, a zoom
 * and a destination rectangle, all fixed at construction. TargetPath stays writable through both
 * the property and the public field. Type derives the kind of action from TargetPath on every
 * read, so changing the path changes the reported type. Equals and GetHashCode compare by value
 * over the constructor-set members.
 */
using System;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Utility.Helper;

namespace VELTATIA.TRS.Common.Core.Logic.Vlm
{
    public class VlmAction : IAction
    {
        private long _targetPageNumber = long.MaxValue;
        private string _namedDestination = null;
        public string _targetPath = null;
        private readonly Magnification _magnification = null;
        private readonly Rectangle _rectangle = new Rectangle(0, 0, 0, 0);
        public readonly long _zoom = long.MaxValue;

        /// <summary>
        /// Wraps the raw magnification in a Magnification and the four coordinates in a Rectangle,
        /// overwriting the long.MaxValue and null field initializers. TargetPath is not set here
        /// and starts as null.
        /// </summary>
        internal VlmAction(long targetPageNumber, string namedDest, long magnification, long zoom,
            long destLeft, long destTop, long destRight, long destBottom)
        {
            _targetPageNumber = targetPageNumber;
            _namedDestination = namedDest;
            _magnification = new Magnification(magnification);
            _zoom = zoom;
            _rectangle = new Rectangle(destLeft, destTop, destRight, destBottom);
        }

        public ActionType Type
        {
            get
            {
                // An empty path means a jump inside the current document (GoTo). Otherwise the
                // lower-cased extension is searched for "pdf" anywhere in it. For example,
                // "report.PDF" gives ".pdf" and returns GoToPDF, while "notes.txt" falls through
                // to LaunchPath.
                if (StringHelper.IsNullOrEmpty(this.TargetPath, true))
                    return ActionType.GoTo;

                if (VELTATIA.TRS.Common.Win.IO.Path.GetExtension(TargetPath).ToLower().IndexOf("pdf") > -1)
                    return ActionType.GoToPDF;

                return ActionType.LaunchPath;
            }
        }

        public long TargetPageNumber
        {
            get
            {
                return _targetPageNumber;
            }
        }
        public string NamedDestination
        {
            get
            {
                return _namedDestination;
            }
        }
        public bool IsNamedDestination
        {
            get
            {
                // True only for a non-null, non-empty name, so null and "" are treated alike.
                return this.NamedDestination != null && this.NamedDestination.Length > 0;
            }
        }
        public virtual string TargetPath
        {
            get
            {
                return _targetPath;
            }
            set
            {
                _targetPath = value;
            }
        }
        public IMagnification Magnification
        {
            get
            {
                return _magnification as IMagnification;
            }
        }
        public IRectangle Rectangle
        {
            get
            {
                return _rectangle as IRectangle;
            }
        }
        public long Zoom
        {
            get
            {
                return _zoom;
            }
        }

        public override bool Equals(object obj)
        {
            // convert to appropriate type and compare the actual data members
            // should be only same if the same object
            if (base.Equals(obj))
                return true;

            if (!(obj is VlmAction))
                return false;

            VlmAction o = (VlmAction)obj;

            // TargetPath is not compared, so two actions that differ only in their path are equal
            // and hash alike.
            if (!(this.TargetPageNumber == o.TargetPageNumber))
                return false;

            if (!StringHelper.Equals(this.NamedDestination, o.NamedDestination, true, true, true))
                return false;

            if (!this.Magnification.Equals(Magnification, o.Magnification))
                return false;

            if (!(Zoom == o.Zoom))
                return false;

            if (!this.Rectangle.Equals(Rectangle, o.Rectangle))
                return false;

            return true;
        }

        public override int GetHashCode()
        {
            // equal objects (same data members) have same hash code
            int result = TargetPageNumber.GetHashCode()
                            ^ Magnification.GetHashCode()
                            ^ Zoom.GetHashCode()
                            ^ Rectangle.GetHashCode();

            // NamedDestination is mixed into the hash only when set, because calling GetHashCode
            // on null would throw.
            if (NamedDestination != null)
                result ^= NamedDestination.GetHashCode();

            return result;
        }
    }
}
