using System.Collections;
using System.Collections.Generic;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.PDF.Interface;
using IDocument = VELTATIA.TRS.Common.PDF.Interface.IDocument;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.Common.Data.Interface;

using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface.Enums;
using VELTATIA.TRS.Job.Interface;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Interface
{
    /// <summary>
    /// Summary description for IFileProperties.
    /// </summary>
    public interface IFileProperties
    {
        /// <summary>
        /// Sets the DMS properties.
        /// </summary>
        /// <param name="propertiesList">The properties list.</param>
        /// <param name="pdfFile">The PDF file.</param>
        /// <param name="vol">The vol.</param>
        /// <param name="counter">The counter.</param>
        /// <param name="logger">The logger.</param>
        /// <returns></returns>
        void SetDmsProperties(SortedList propertiesList, DmsFile pdfFile, IVolume vol, IPageCounter counter, ILogWriter logger, IJob job);
        void SetDmsProperties(SortedList propertiesList, DmsFile pdfFile, IVolume vol);

        /// <summary>
        /// Sets the PDF properties.
        /// </summary>
        /// <param name="propertiesList">The properties list.</param>
        /// <param name="pdfDoc">The PDF Doc.</param>
        /// <returns></returns>
        void SetPdfProperties(SortedList propertiesList, IDocument pdfDoc);
    }
}
