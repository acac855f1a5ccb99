using System.Collections;
using VELTATIA.TRS.Common.Office.Interface.Word;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface.Enums;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Interface
{
    /// <summary>
    /// Defines the interface for the Table Generator Strategy.
    /// </summary>
    public interface ITableGeneratorStrategy : ITableGenerator
    {

        #region Properties

        /// <summary>
        /// The Table Template being used.
        /// </summary>
        IDocument TableTemplate { get; set; }

        #endregion
        #region Public Properties

        /// <summary>
        /// Gets the Table Lead.
        /// </summary>
        string TabLead { get; }

        #endregion
        #region Public Methods

        /// <summary>
        /// Opens the Selected Template.
        /// </summary>
        /// <param name="template">Path of the template to be opened.</param>
        void OpenTemplate(string template);

        /// <summary>
        /// Saves the Created Table
        /// </summary>
        /// <param name="saveAsName"></param>
        void SaveTemplate(string saveAsName);

        /// <summary>
        /// Generates the Word and PDF
        /// </summary>
        /// <param name="entries"></param>
        /// <returns>true or false depending on the success</returns>
        bool GenerateWordAndPDFTable(CollectionBase entries);

        /// <summary>
        /// Generates the PDF
        /// </summary>
        /// <returns>true or false depending on the success</returns>
        bool GeneratePDFTable();

        /// <summary>
        /// Set Repeating Table Flag.
        /// </summary>
        /// <param name="addForRepeatingRow">if this flag is true the headings are added.</param> 
        void SetAddForRepeatingRowFlag(bool addForRepeatingRow);

        #endregion

    }
}
