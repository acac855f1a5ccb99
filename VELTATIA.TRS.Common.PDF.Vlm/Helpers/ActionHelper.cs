/*
 * Turns a PDF action into an ActionInfo record that describes the link type, destination page,
 * target file, zoom and window behaviour. GetActionInfo first fills in defaults and then switches
 * on the action subtype to walk the COS dictionaries. Along the way it resolves names through
 * GetNamedDestDestination, which scans the document's named-destination list, and it reads zoom
 * and page data from the destination it reaches. For GoToR and Launch it then reads
 * vendor-prefixed keys through GetInformationForVirtualContents. An early return leaves whatever
 * was filled so far, with the defaults kept for everything else.
 */
using System;
using VELTATIA.TRS.Common.PDF.Interface;
using VELTATIA.TRS.Common.PDF.Interface.Enums;
using VELTATIA.TRS.Common.PDF.Logic;

namespace VELTATIA.TRS.Common.PDF.Vlm.Helpers
{
    public static class ActionHelper
    {
        /// <summary>
        /// Builds the ActionInfo in one pass; documentFolder is used only to resolve relative file
        /// paths. With checkDest false, a GoToR whose destination was resolved by name skips
        /// reading zoom and page.
        /// </summary>
        public static ActionInfo GetActionInfo(IDocument doc, IAction action, string documentFolder, bool checkDest = true)
        {
            ActionInfo actionInfo = new ActionInfo();
            // These defaults are what callers see when data is missing: NeedAnalysis, DestPage -1
            // and Magnification -1.
            actionInfo.Action = ActionTypes.NeedAnalysis;
            actionInfo.DestPage = -1;
            actionInfo.DestPageType = (int)DestPageTypes.Page;
            actionInfo.ActionProperties.Magnification = -1;
            // A null action, or one without a COS object, comes back with Action still
            // NeedAnalysis.
            if (action == null)
                return actionInfo;
            ICosObject actionObj = action.GetCosObj();

            if (actionObj == null)
                return actionInfo;
            // Keeps the action dictionary itself, because actionObj is reassigned while the
            // destination is walked below.
            ICosObject actionDictObj = actionObj;

            if (actionObj is ICosObject2)
            {
                // Indirect is set only when the COS implementation exposes ICosObject2; otherwise
                // it keeps its default.
                actionInfo.Indirect = ((ICosObject2)actionObj).IsIndirect();
            }

            // True when the destination was reached through a named destination; this decides
            // which magnification field gets the zoom and whether the GoToR page is read.
            bool isImmediateDest = false;
            switch (action.SubType)
            {
                case "GoTo":
                    actionInfo.Action = ActionTypes.GoTo;
                    // Follows nested D entries until it reaches a non-dictionary, for example
                    // action dictionary to D to a destination array.
                    while (actionObj != null && actionObj.GetType() == CosTypes.coDictionary)
                        actionObj = actionObj.DictGet("D");

                    if (actionObj == null || actionObj.GetType() == CosTypes.coNull)
                        return actionInfo;

                    // A string or name is looked up as a named destination. If the lookup fails,
                    // the method returns with NamedDestination and DestPageType Named already set.
                    if (actionObj.GetType() == CosTypes.coString || actionObj.GetType() == CosTypes.coName)
                    {
                        actionObj = GetNamedDestDestination(doc, actionInfo, actionObj);
                        if (actionObj == null)
                            return actionInfo;

                        isImmediateDest = true;
                    }
                    else if (actionObj.GetType() != CosTypes.coArray &&
                             actionObj.GetType() != CosTypes.coName &&
                             actionObj.GetType() != CosTypes.coString &&
                             actionObj.GetType() != CosTypes.coNull)
                        return actionInfo;
                    // An array destination falls through to the page and zoom reading after the
                    // switch.
                    break;
                case "GoToR":
                    actionInfo.Action = ActionTypes.GoToR;
                    if (actionObj == null || actionObj.GetType() == CosTypes.coNull)
                        return actionInfo;

                    string destFile = string.Empty;
                    // UF is preferred over F, at the top level and again inside a
                    // file-specification dictionary.
                    ICosObject destFileObj = actionObj.DictGet("UF") ?? actionObj.DictGet("F");
                    if (destFileObj.GetType() == CosTypes.coString)
                        destFile = destFileObj.StringValue();
                    else if (destFileObj.GetType() == CosTypes.coDictionary)
                        destFile = destFileObj.DictGet("UF")?.StringValue() ?? destFileObj.DictGet("F")?.StringValue();

                    // The normalised path is kept as-is for DMS paths and absolute paths; a
                    // relative path is resolved against documentFolder into FullDestFile.
                    actionInfo.DestFile = PathHelper.FormatDestPath(destFile);
                    destFile = actionInfo.DestFile;
                    if (PathHelper.IsDmsPath(destFile))
                        actionInfo.FullDestFile = actionInfo.DestFile;
                    else
                    {
                        actionInfo.UseAbsolutePath = PathHelper.IsUsedAbsolutePath(destFile);
                        if (!actionInfo.UseAbsolutePath)
                            actionInfo.FullDestFile = PathHelper.GetFullPathFromRelativePath(documentFolder, destFile);
                        else
                            actionInfo.FullDestFile = actionInfo.DestFile;
                    }
                    // NewWindow is read here, while actionObj is still the action dictionary and
                    // before it is replaced by D.
                    GetOpenWindowTypeObj(actionInfo, actionObj);

                    while (actionObj != null && actionObj.GetType() == CosTypes.coDictionary)
                        actionObj = actionObj.DictGet("D");
                    if (actionObj == null || actionObj.GetType() == CosTypes.coNull)
                        return actionInfo;

                    if (actionObj.GetType() == CosTypes.coString || actionObj.GetType() == CosTypes.coName)
                    {
                        actionObj = GetNamedDestDestination(doc, actionInfo, actionObj);
                        if (actionObj == null)
                            return actionInfo;

                        isImmediateDest = true;
                    }
                    else if (actionObj.GetType() == CosTypes.coArray)
                    {
                        // In a GoToR array the first element is either a name, which is resolved
                        // through doc, or a page number. A page number is stored directly as
                        // DestPage, because the block after the switch only reads the page index
                        // itself for GoTo.
                        ICosObject child = actionObj.ArrayGet(0);
                        if (child.GetType() == CosTypes.coString || child.GetType() == CosTypes.coName)
                        {
                            actionObj = GetNamedDestDestination(doc, actionInfo, child);
                            if (actionObj == null)
                                return actionInfo;

                            isImmediateDest = true;
                        }
                        else if (child.IsNumber())
                            actionInfo.DestPage = child.IntegerValue();
                    }
                    else if (actionObj.GetType() != CosTypes.coArray &&
                             actionObj.GetType() != CosTypes.coName &&
                             actionObj.GetType() != CosTypes.coString &&
                             actionObj.GetType() != CosTypes.coNull)
                        return actionInfo;
                    break;
                case "Launch":
                    actionInfo.Action = ActionTypes.Launch;
                    // A Launch action with no file entry only gets its vendor DMS data and
                    // returns.
                    ICosObject linkObj = actionObj.DictGet("UF") ?? actionObj.DictGet("F");
                    if (linkObj == null || linkObj.GetType() == CosTypes.coNull)
                    {
                        GetInformationForVirtualContents(actionObj, ref actionInfo);
                        return actionInfo;
                    }

                    string launchFile = string.Empty;
                    if (linkObj.GetType() == CosTypes.coString)
                        launchFile = linkObj.StringValue();

                    else if (linkObj.GetType() == CosTypes.coDictionary)
                        launchFile = linkObj.DictGet("UF")?.StringValue() ?? linkObj.DictGet("F")?.StringValue();

                    actionInfo.DestFile = PathHelper.FormatDestPath(launchFile);
                    launchFile = actionInfo.DestFile;
                    if (PathHelper.IsDmsPath(actionInfo.DestFile))
                        actionInfo.FullDestFile = actionInfo.DestFile;
                    else
                    {
                        actionInfo.UseAbsolutePath = PathHelper.IsUsedAbsolutePath(launchFile);
                        if (!actionInfo.UseAbsolutePath)
                            actionInfo.FullDestFile = PathHelper.GetFullPathFromRelativePath(documentFolder, launchFile);
                        else
                            actionInfo.FullDestFile = actionInfo.DestFile;
                    }
                    // Launch and URI both end with the fixed pair DestPage 0 and Magnification 98.
                    actionInfo.DestPage = 0;
                    actionInfo.ActionProperties.Magnification = 98;

                    GetOpenWindowTypeObj(actionInfo, actionObj);

                    break;
                case "URI":
                    actionInfo.Action = ActionTypes.URI;
                    // Follows nested URI entries the same way GoTo follows D; only a final string
                    // is stored as both DestFile and FullDestFile.
                    while (actionObj != null && actionObj.GetType() == CosTypes.coDictionary)
                        actionObj = actionObj.DictGet("URI");
                    if (actionObj == null || actionObj.GetType() == CosTypes.coNull)
                        return actionInfo;
                    if (actionObj.GetType() == CosTypes.coString)
                    {
                        string destFile1 = actionObj.StringValue();
                        actionInfo.DestFile = destFile1;
                        actionInfo.FullDestFile = destFile1;
                    }
                    else if (actionObj.GetType() != CosTypes.coString && actionObj.GetType() != CosTypes.coNull)
                        return actionInfo;
                    actionInfo.DestPage = 0;
                    actionInfo.ActionProperties.Magnification = 98;
                    break;
                default:
                    // Unhandled subtypes keep Action as NeedAnalysis and mark DestPageType -1.
                    actionInfo.DestPageType = -1;
                    break;
            }

            if (actionInfo.Action == ActionTypes.GoTo || actionInfo.Action == ActionTypes.GoToR)
            {
                // Skipped only for GoToR with a name-resolved destination when checkDest is false.
                // Trace: GoToR, isImmediateDest true, checkDest false gives false || false ||
                // false, so zoom and page are not read.
                if (actionInfo.Action != ActionTypes.GoToR || !isImmediateDest || checkDest)
                {
                    if (actionInfo.Action != ActionTypes.GoToR)
                    {
                        // GoTo takes its page index from the destination; GoToR keeps the page
                        // number taken from its array.
                        actionInfo.DestPage = actionObj.GetDestPageIndex();
                    }
                    actionInfo.ZoomRect = new FixedRect(actionObj.GetDestZoomRect());
                    actionInfo.Zoom = actionObj.GetDestZoom();

                    // Maps the fit-view type string and the zoom value to one magnification code.
                    int zoomType = Translation.GetMagnificationValueFromString(actionObj.GetDestFitViewType(), actionInfo.Zoom);

                    if (!isImmediateDest)
                    {
                        actionInfo.ActionProperties.Magnification = zoomType;
                    }
                    else
                    {
                        // For a named destination the zoom goes to NamedDestMagnification, so
                        // Magnification keeps the Fit value set by GetNamedDestDestination.
                        actionInfo.ActionProperties.NamedDestMagnification = zoomType;
                        // This guarded read matters only for GoToR, since GoTo already read the
                        // index above. If it throws, DestPage keeps its earlier value.
                        try
                        {
                            actionInfo.DestPage = actionObj.GetDestPageIndex();
                        }
                        catch (Exception)
                        {
                        }
                        
                    }
                }

            }
            if (actionInfo.Action == ActionTypes.GoToR || actionInfo.Action == ActionTypes.Launch)
            {
                // actionObj may by now be the resolved destination rather than the action
                // dictionary; the store keys are read from the action dictionary itself.
                GetInformationForVirtualContents(actionDictObj, ref actionInfo);
            }
            return actionInfo;
        }

        /// <summary>
        /// An absent or null NewWindow gives NotDefined. A boolean is read through
        /// ICosObject2.BooleanValue when available, or else as a nonzero integer. Any other type
        /// leaves OpenWindowType unchanged.
        /// </summary>
        private static void GetOpenWindowTypeObj(ActionInfo actionInfo, ICosObject actionObj)
        {
            ICosObject newWindowValue = actionObj.DictGet("NewWindow");
            if (newWindowValue != null)
            {
                if (newWindowValue.GetType() == CosTypes.coNull)
                    actionInfo.ActionProperties.OpenWindowType = (int)EDLinkOpenWindowType.NotDefined; //makes it auto determined when saving
                else if (newWindowValue.GetType() == CosTypes.coBoolean)
                {
                    if (newWindowValue is ICosObject2)
                    {
                        if (((ICosObject2)newWindowValue).BooleanValue())
                            actionInfo.ActionProperties.OpenWindowType = (int)EDLinkOpenWindowType.NewWindow;
                        else
                            actionInfo.ActionProperties.OpenWindowType = (int)EDLinkOpenWindowType.SameWindow;
                    }
                    else
                    {
                        if (Convert.ToBoolean(newWindowValue.IntegerValue()))
                            actionInfo.ActionProperties.OpenWindowType = (int)EDLinkOpenWindowType.NewWindow;
                        else
                            actionInfo.ActionProperties.OpenWindowType = (int)EDLinkOpenWindowType.SameWindow;
                    }
                }
            }
            else
                actionInfo.ActionProperties.OpenWindowType = (int)EDLinkOpenWindowType.NotDefined;//makes it auto determined when saving
        }

        /// <summary>
        /// For a string or name, records the name, sets Fit magnification and the Named page type,
        /// then looks the name up; any other object is returned unchanged.
        /// </summary>
        public static ICosObject GetNamedDestDestination(IDocument doc, ActionInfo actionInfo, ICosObject actionObj)
        {
            if (actionObj.GetType() == CosTypes.coString || actionObj.GetType() == CosTypes.coName)
            {
                actionInfo.ActionProperties.Magnification = (int)EDLinkMagnification.Fit;
                actionInfo.DestPageType = (int)DestPageTypes.Named;
                if (actionObj.GetType() == CosTypes.coString)
                    actionInfo.NamedDestination = actionObj.StringValue();
                else
                    actionInfo.NamedDestination = actionObj.NameValue();
                return GetNamedDestDestination(doc, actionInfo.NamedDestination);
            }
            return actionObj;
        }

        /// <summary>
        /// Searches linearly for an exact name match, and the first match wins. A null or empty
        /// name, or no match, returns null.
        /// </summary>
        public static ICosObject GetNamedDestDestination(IDocument doc, string namedDestination)
        {
            if (string.IsNullOrEmpty(namedDestination))
                return null;

            INamedDestination2 destinationItem = null;
            for (int i = 0; i < doc.NamedDestinationCount; i++)
            {
                // Items that are not INamedDestination2 become null here and fail the type test
                // below, so they are skipped.
                INamedDestination2 item = doc.GetNamedDestination(i) as INamedDestination2;
                if (item is INamedDestination && item.Name == namedDestination)
                {
                    destinationItem = item;
                    break;
                }
            }
            if (destinationItem != null)
            {
                ICosObject obj = destinationItem.GetActionObj();
                // Follows nested D entries to the destination itself; a null result is reported as
                // null.
                while (obj.IsDic())
                    obj = obj.DictGet("D");
                if (obj.IsNull())
                    return null;
                return obj;
            }
            return null;
        }

        /// <summary>
        /// Reads vendor keys from the action dictionary. DestPageType is overridden only when the
        /// stored value is a number, and that early return also skips the DMS fields. A
        /// bookmark-title page type needs a non-numeric title, or it falls back to Page.
        /// </summary>
        private static void GetInformationForVirtualContents(ICosObject actionObj, ref ActionInfo actionInfo)
        {
            if (actionObj.GetType() == CosTypes.coDictionary)
            {
                ICosObject destPageType = actionObj.DictGet("VELVOVO:DESTPAGETYPE");
                if (destPageType == null || !destPageType.IsNumber())
                    return;
                actionInfo.DestPageType = destPageType.IntegerValue();
                if (actionInfo.DestPageType == (int)DestPageTypes.BookmardTitle)
                {
                    ICosObject bookmarkTitle = actionObj.DictGet("VELVOVO:BOOKMARDTITLE");
                    if (bookmarkTitle != null && !bookmarkTitle.IsNumber())
                        actionInfo.BookmarkTitle = bookmarkTitle.StringValue();
                    else
                        actionInfo.DestPageType = (int)DestPageTypes.Page;
                }
            }
            // Each DMS field is copied independently; a missing key gives a null string or an
            // integer 0.
            if (actionInfo.Action == ActionTypes.GoToR || actionInfo.Action == ActionTypes.Launch)
            {

                actionInfo.DestDmsInfo.Dms = actionObj.DictGet("VELVOVO:DMS")?.StringValue();
                actionInfo.DestDmsInfo.Volume = actionObj.DictGet("VELVOVO:VOLUME")?.StringValue();
                actionInfo.DestDmsInfo.InitialId = actionObj.DictGet("VELVOVO:INITIALID")?.StringValue();
                actionInfo.DestDmsInfo.FileId = actionObj.DictGet("VELVOVO:FILEID")?.StringValue();
                actionInfo.DestDmsInfo.Version = actionObj.DictGet("VELVOVO:CURRENTVERSION")?.StringValue();
                actionInfo.DestDmsInfo.ContentType = actionObj.DictGet("VELVOVO:CONTENTTYPE")?.StringValue();                
                actionInfo.DestDmsInfo.ReferencePath = actionObj.DictGet("VELVOVO:REFERENCEPATH")?.StringValue();
                actionInfo.DestDmsInfo.FileName = actionObj.DictGet("VELVOVO:FILENAME")?.StringValue();

                actionInfo.DestDmsInfo.CreatedDate = actionObj.DictGet("VELVOVO:CREATEDDATE")?.StringValue();
                actionInfo.DestDmsInfo.ModifiedDate = actionObj.DictGet("VELVOVO:MODIFIEDDATE")?.StringValue();
                actionInfo.DestDmsInfo.IsPrimaryRendition = actionObj.DictGet("VELVOVO:PRIMARYRENDITION")?.IntegerValue() ?? 0;
                actionInfo.DestDmsInfo.PageCount = actionObj.DictGet("VELVOVO:PAGECOUNT")?.IntegerValue() ?? 0;

                actionInfo.DestDmsInfo.ApplicationName = actionObj.DictGet("VELVOVO:DESTAPPLICATIONNAME")?.StringValue();
                actionInfo.DestDmsInfo.ApplicationKey = actionObj.DictGet("VELVOVO:DESTAPPLICATIONKEY")?.StringValue();
                actionInfo.DestDmsInfo.SubmissionNumber = actionObj.DictGet("VELVOVO:DESTSUBMISSIONNUMBER")?.StringValue();
                actionInfo.DestDmsInfo.SubmissionKey = actionObj.DictGet("VELVOVO:DESTSUBMISSIONKEY")?.StringValue();

                actionInfo.DestDmsInfo.GroupName = actionObj.DictGet("VELVOVO:DESTGROUPNAME")?.StringValue();
                actionInfo.DestDmsInfo.LeafNodeKey = actionObj.DictGet("VELVOVO:DESTLEAFNODEKEY")?.IntegerValue() ?? 0;
            }
        }
    }
}
