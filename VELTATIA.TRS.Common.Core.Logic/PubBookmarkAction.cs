/*
 * Describes a bookmark's action: target page, named destination, view rectangle, zoom and
 * magnification. One constructor copies an existing IAction. The other converts a PDF action: it
 * parses the subtype into ActionType, resolves named destinations to a page through the PDF
 * document, and maps the PDF fit mode to a magnification name with TransformPDFMagnificationToVcm.
 * Parsing failures are logged at debug level and leave default values instead of throwing.
 */
using System;
using log4net;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using Unity;
using Unity;

namespace VELTATIA.TRS.Common.Core.Logic
{
    public class PubBookmarkAction : IPubBookmarkAction
	{
		#region Private Members

        private log4net.ILog _log = log4net.LogManager.GetLogger(typeof(IPubBookmarkAction));
		#endregion Private Members

		#region Properties

        public string NamedDestination { get; } = null;

        public IRectangle Rectangle { get; } = null;

        private ActionType _type = ActionType.None;

        /// <summary>
        /// The default kept when a PDF action is not a GoTo or GoToR with a fixed destination. The
        /// IAction constructor replaces it.
        /// </summary>
        public IMagnification Magnification { get; } = new Magnification(7);

        public long TargetPageNumber { get; } = 0;

        public string TargetPath {get; set;} = null;

        private bool _isNamedDestination = false;

        private long _zoom = 0;

        #endregion Properties

        [InjectionConstructor]
        public PubBookmarkAction()
        {
        }

        /// <summary>
        /// Copies every value of another action, including the private type, zoom and
        /// named-destination flag.
        /// </summary>
        public PubBookmarkAction(IAction action)
        {
            this.NamedDestination = action.NamedDestination;
            this.Rectangle = action.Rectangle;
            this.TargetPageNumber = action.TargetPageNumber;
            this.TargetPath = action.TargetPath;
            this.Magnification = action.Magnification;

            this._type = action.Type;
            this._zoom = action.Zoom;
            this._isNamedDestination = action.IsNamedDestination;


        }

        public PubBookmarkAction(VELTATIA.TRS.Common.PDF.Interface.IAction action, VELTATIA.TRS.Common.PDF.Interface.IDocument pdfDoc)
        {
            //1. get the targetpath
            if (action.Location != null)
            {
                // After this step TargetPath is never null: it is the PDF location or an empty
                // string.
                TargetPath = action.Location;
            }
            else
            {
                TargetPath = String.Empty;
            }

            //2. get the action type
            try
            {
                // The match is case-insensitive. An unknown or null subtype throws, which sets
                // type None and returns early, leaving page 0, NamedDestination null and the
                // default magnification.
                _type = (ActionType)Enum.Parse(typeof(ActionType), action.SubType, true);
            }
            catch (Exception error)
            {
                _log.Debug("Couldn't parse action type" + error.ToString());
                _type = ActionType.None;
                return;
            }

            try
            {
                // 3 .get the target page number and the type of magnification.
                if (action.Destination == null)
                {
                    // With no destination, -1 marks "no target page".
                    TargetPageNumber = -1;
                    NamedDestination = string.Empty;
                }
                else
                {
                    _isNamedDestination = action.HasNamedDest;

                    // 2.1 if we have a named destination, resolve it
                    if (_isNamedDestination)
                    {
                        NamedDestination = action.Destination;
                        // If the name cannot be resolved, the exception is logged and
                        // TargetPageNumber keeps its value of 0.
                        try
                        {
                            //resolve named action and get fixed page number
                            TargetPageNumber = Convert.ToInt64(pdfDoc.ResolveName(NamedDestination));
                        }
                        catch (Exception error)
                        {
                            _log.Debug("Unable to resolve named destination.  Named destination might not exist.", error);
                        }
                    }
                    else // else if we have a fixed page number
                    {
                        double pageNum;
                        // NumberStyles.Integer takes "12" as page 12. A value such as "12.5" fails
                        // to parse and leaves the page at 0.
                        if (Double.TryParse(action.Destination, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.CurrentCulture, out pageNum))
                        {
                            //fixed page number
                            TargetPageNumber = Convert.ToInt64(pageNum); 
                        }

                        //2.1 only if Action is GoTo or GoToR we need the magnification
                        if (_type == ActionType.GoTo || _type == ActionType.GoToR)
                        {
                            //get rect & zoom
                            try
                            {
                                VELTATIA.TRS.Common.PDF.Interface.Rect viewRect = action.ViewDestinationRectangle;
                                // A coordinate equal to Int32.MinValue is treated as unspecified
                                // and becomes 0.
                                int left = viewRect.left == Int32.MinValue ? 0 : viewRect.left;
                                int top = viewRect.top == Int32.MinValue ? 0 : viewRect.top;
                                int right = viewRect.right == Int32.MinValue ? 0 : viewRect.right;
                                int bottom = viewRect.bottom == Int32.MinValue ? 0 : viewRect.bottom;

                                IRectangle rect = new Rectangle(0, 0, 0, 0);
                                // FromLTRB is called on a throwaway all-zero rectangle, and its
                                // return value is what gets stored.
                                Rectangle = rect.FromLTRB(left, top, right, bottom);
                            }
                            catch (Exception error)
                            {
                                _log.Debug("Unable to retrieve destination rectangle.", error);
                            }

                            _zoom = action.Zoom;
                            string magnificationType = TransformPDFMagnificationToVcm(_isNamedDestination, action.Magnification, _zoom);
                            Magnification = new Magnification(magnificationType);
                        }

                    }
                }
            }
            catch (Exception error)
            {
                // Any other failure while reading the destination resets the page to -1 and the
                // name to empty. Type and TargetPath keep the values already set.
                _log.Debug("Couldn't parse destination " + error.ToString());
                //just let it ride out.
                TargetPageNumber = -1;
                NamedDestination = string.Empty;
            }

        }

        public ActionType Type
        {
            get { return _type; }
        }

        public bool IsNamedDestination
        {
            get { return _isNamedDestination; }
        }

        public long Zoom
        {
            get { return _zoom; }
        }

        /// <summary>
        /// Maps a PDF fit mode, compared in upper case, to a magnification name. A named
        /// destination always gives "NamedDestination". "xyz" gives "InheritZoom" when zoom is
        /// Int32.MinValue and "Fixed" otherwise (for example, zoom 150). "FitB" and "FitBH" both
        /// give "FitBounding". Any unrecognised mode falls back to "InheritZoom".
        /// </summary>
        public string TransformPDFMagnificationToVcm(bool isNamedDestination, string pdfMag, long zoom)
        {
            if (isNamedDestination)
            {
                pdfMag = "NamedDestination";
            }
            else if (pdfMag.ToUpper() == "XYZ")
            {
                if (zoom == Int32.MinValue)
                    pdfMag = "InheritZoom";
                else
                    pdfMag = "Fixed";
            }
            else if (pdfMag.ToUpper() == "FITH")
            {
                pdfMag = "FitHorizontal";
            }
            else if (pdfMag.ToUpper() == "FITB" || pdfMag.ToUpper() == "FITBH")
            {
                pdfMag = "FitBounding";
            }
            else if (pdfMag.ToUpper() == "FITR")
            {
                pdfMag = "FitRectangle";
            }
            else if (pdfMag.ToUpper() == "FITV")
            {
                pdfMag = "FitVertical";
            }
            else if (pdfMag.ToUpper() == "FIT")
            {
                pdfMag = "Fit";
            }
            else
            {
                pdfMag = "InheritZoom";
            }
            return pdfMag;
        }

    }
}
