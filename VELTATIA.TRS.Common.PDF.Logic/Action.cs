/*
 * Plain data for a link or bookmark action: the kind of action, the page or file it targets, and
 * how the view is zoomed. It also sets how these values look in JSON, and holds a COM-visible
 * converter between ActionType values and their names.
 */
using VELTATIA.TRS.Common.PDF.Interface;
using VELTATIA.TRS.Common.PDF.Interface.Enums;
using Newtonsoft.Json;
using System;
using System.Runtime.InteropServices;

namespace VELTATIA.TRS.Common.PDF.Logic
{
    public class ActionInfo
    {
        /// <summary>
        /// Action values that open another document: a go-to into a PDF, or a file launch.
        /// </summary>
        public enum ActionValues
        {
            OpenDocument = AfcConst.ACT_GOTOR,
            OpenFile = AfcConst.ACT_OPENFILE
        }

        #region Action Info
        /// <summary>
        /// The default 4 is what Translation.GetActionValueFromActionTypeName returns for an
        /// unrecognised name, and GetActionTypeNameFromValue shows it as NONE.
        /// </summary>
        public int Action { get; set; } = 0x04;
        
        /// <summary>
        /// Held zero-based in memory and one-based in JSON, so the default -1 is written as 0.
        /// </summary>
        [JsonConverter(typeof(JsonConverterPageNumber))]
        public int DestPage { get; set; } = -1;
        
        public string DestFile { get; set; } = string.Empty;

        public string FullDestFile { get; set; } = string.Empty;
       
        public string NamedDestination { get; set; } = string.Empty;
        
        /// <summary>
        /// Held in units of 1/10000, while JSON carries the decimal value, so 15000 is written as
        /// 1.5.
        /// </summary>
        [JsonConverter(typeof(JsonConverterFixed))]
        public int Zoom { get; set; } = 0;

        public FixedRect ZoomRect { get; set; } = new FixedRect();

        public bool UseAbsolutePath { get; set; } = false;

        public bool Indirect { get; set; } = true;

        public bool UnicodeNamed { get; set; } = true;

        public ActionProperties ActionProperties { get; set; } = new ActionProperties();

        public int DestPageType = -1;
        #endregion

        public string BookmarkTitle { get; set; } = string.Empty;

        public DmsInfo DestDmsInfo { get; set; } = new DmsInfo();
    }

    public class ActionProperties
    {
        public int Magnification = 1;

        public int NamedDestMagnification = 6;

        public int OpenWindowType = 0;

        public int PageJustification = 0;
    }

    [ComVisible(true)]
    [Guid("3b309790-d02e-4b32-8b31-fcb7de2c6f42")]
    [ClassInterface(ClassInterfaceType.None)]
    public class ActionTypeConverter : IActionTypeConverter
    {
        public string FromActionType(ActionType actionType)
        {
            return actionType.ToString();
        }

        public ActionType ToActionType(string actionType)
        {
            // Matching ignores case, and Enum.Parse throws for null or for a name that ActionType
            // doesn't define.
            return (ActionType)Enum.Parse(typeof(ActionType), actionType, true);
        }
    }
}
