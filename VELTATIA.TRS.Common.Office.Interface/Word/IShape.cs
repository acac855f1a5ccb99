using System;
using System.Runtime.InteropServices;

namespace VELTATIA.TRS.Common.Office.Interface.Word
{
    [ComVisible(true)]
    [Guid("88066F85-A66C-4200-A049-D2970240546F")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IShape
    {
        /// <summary>
        /// Please use IWordUtility to get the width
        /// </summary>
        Single Width { get; set; }

        /// <summary>
        /// Please use IWordUtility to get the height
        /// </summary>
        Single Height { get; set; }

        /// <summary>
        /// Position is read-only, while Width and Height can be set.
        /// </summary>
        Single LeftPosition { get; }

        Single TopPosition { get; }

        String ShapeType { get; }

        /// <summary>
        /// Warning: Align options are various
        /// </summary>
        Int32 GetAlignment();

        IFont GetTextFont();

        /// <summary>
        /// This copies from another IShape, which may come from the same driver.
        /// </summary>
        void CopyFrom(IShape shape);

        String Text { get; set; }

        IPageSetup PageSetup { get; }

    }
}
