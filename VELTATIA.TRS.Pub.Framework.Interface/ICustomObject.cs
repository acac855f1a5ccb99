using System;
using System.Collections;
using System.Xml;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Pub.Framework.Interface.Enums;

namespace VELTATIA.TRS.Pub.Framework.Interface
{
    /// <summary>
    /// Interface to define a custom object with Publication, SortedList, and Object.
    /// </summary>
    public interface ICustomObject : IDisposable
    {
        /// <summary>
        /// Get unmodified orininal publication used for wizard comparison
        /// </summary>
        IPublication OriginalPublication { get; }

        /// <summary>
        /// Publication property
        /// </summary>
        IPublication Publication { get; set; }

        /// <summary>
        /// Tag property
        /// </summary>
        object Tag { get; set; }

        /// <summary>
        /// Template Publication property.
        /// </summary>
        IPublication TemplatePublication { get; set; }

        /// <summary>
        /// WizType property used for data committal.
        /// </summary>
        WizType WizType { get; set; }

        /// <summary>
        /// Property to hold the source XML File as found in the IXP3.
        /// </summary>
        XmlDocument XmlDocStandard { get; set; }

        /// <summary>
        /// Property to hold the list of submissions used for successive submissions.
        /// </summary>
        SubmissionInfoCollection SubmissionInfos { get; set; }

        /// <summary>
        /// Bit flags containing specific options when using the New Pub from eCTD wizard.
        /// </summary>
        PubFromEctdOptionBits PubFromEctdOptionBits { get; set; }

        /// <summary>
        /// A copy of the original template publication top level first page number custom properties.
        /// </summary>
        SortedList OrigTemplateCustomVars { get; set; }

        /// <summary>
        /// Method to initialize the publication property.
        /// </summary>
        /// <param name="pub">The publication to initialize.</param>
        void Initialize(IPublication pub);
    }
}
