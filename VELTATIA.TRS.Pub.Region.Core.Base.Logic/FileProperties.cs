/*
 * Copies property values from a sorted list either onto a PDF document's info fields or onto the
 * attributes of a DMS file. The PDF path writes only four fixed info keys. The DMS path opens a
 * metadata repository from the injected service helper and reads the file's attributes. For each
 * list key that names an attribute, it stores the value after running it through the lazily
 * obtained variable evaluator, falling back to the raw value when evaluation gives no text. It
 * then saves the attributes in one call, and any exception is logged and rethrown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Logging.Timer;
using Unity;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.Job.Interface;
using log4net;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic
{
    public class FileProperties : IFileProperties
    {
        #region Fields

        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private IPubVariableEvaluator _pubVariableEvaluator;

        #endregion

        #region Properties
        [Dependency]
        public Func<IPubVariableEvaluator> GetPubVariableEvaluator { get; set; }
		/// <summary>
		/// Calls the factory on first access and caches the result for later accesses; if no
		/// factory was injected it returns null and tries again next time.
		/// </summary>
		protected IPubVariableEvaluator PubVariableEvaluator
        {
            get
            {
                if (_pubVariableEvaluator == null && GetPubVariableEvaluator != null)
                    _pubVariableEvaluator = GetPubVariableEvaluator();
                return _pubVariableEvaluator;
            }
        }

        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        #endregion

        #region Public Instance Methods

		/// <summary>
		/// Sets Pdf properties, defined in job task
		/// </summary>
		/// <param name="propertiesList">sorted list of values properties</param>
		/// <param name="pdfDoc">pdf document</param>
        public void SetPdfProperties(SortedList propertiesList, VELTATIA.TRS.Common.PDF.Interface.IDocument pdfDoc)
        {
            // A null or empty list leaves the document unchanged.
            if (propertiesList == null || propertiesList.Count == 0)
            {
                return;
            }

            // The SortedList indexer returns null for an absent key, so missing properties are
            // skipped, and keys other than these four are ignored.
            if (propertiesList["Title"] != null)
            {
                pdfDoc.SetInfo("Title", propertiesList["Title"].ToString());
            }
            if (propertiesList["Author"] != null)
            {
                pdfDoc.SetInfo("Author", propertiesList["Author"].ToString());
            }
            if (propertiesList["Subject"] != null)
            {
                pdfDoc.SetInfo("Subject", propertiesList["Subject"].ToString());
            }
            if (propertiesList["Keywords"] != null)
            {
                pdfDoc.SetInfo("Keywords", propertiesList["Keywords"].ToString());
            }
        }
        
        /// <summary>
        /// Sets Dms properties, defined in job task
        /// </summary>
        /// <param name="propertiesList">sorted list of values properties</param>
        /// <param name="pdfFile">pdf file</param>
        /// <param name="vol">volume</param>
        /// <param name="counter">page counter</param>
        /// <param name="logger">log writer</param>
        /// <param name="job">job</param>
        public void SetDmsProperties(SortedList propertiesList, DmsFile pdfFile, IVolume vol)
        {
            // Outside a job (a table generated on its own) the variables are evaluated from the
            // volume alone.
            SetDmsProperties(propertiesList, pdfFile, vol, null, null, null);
        }

        public void SetDmsProperties(SortedList propertiesList, DmsFile pdfFile, IVolume vol, IPageCounter counter, ILogWriter logger, IJob job)
        {
            try
            {
                using (LogTimerFactory.DMSTimer(Log, "SetDmsProperties"))
                {
					// The repository is disposed when this block ends, including on the early
					// return for an empty list just below.
					using (var repository = GetServiceHelper().GetDmsMetaRepository())
					{
						if (propertiesList == null || propertiesList.Count == 0)
						{
							return;
						}

						// When the file has no attributes, nothing is evaluated or saved.
						var attributes = repository.FileGetAttributes(pdfFile);
						if (attributes != null)
						{
							// The attribute names are collected once and used to decide which list
							// keys apply.
							var propertiesNames = new ArrayList(attributes.Select(a => a.AttributeType.Name).ToArray());

							foreach (var propName in propertiesList.Keys)
							{
								string sPropName = propName.ToString();
								// Matching tries the key as written, then lowercased, then
								// uppercased, and the first hit wins; e.g. key "Title" matches an
								// attribute "title" through the second branch, while an attribute
								// "TiTle" is never matched by "Title".
								if (propertiesNames.Contains(sPropName))
								{
									// Counter, logger and job may be null when called through the
									// three-argument overload.
									string attributeValue = PubVariableEvaluator.EvaluateDmsVariables(propertiesList[sPropName].ToString(), vol, counter, logger, job);
									var attr = attributes.FirstOrDefault(a => a.AttributeType.Name.Equals(sPropName));
									// When the evaluated text is null or empty, the unevaluated
									// list value is stored instead.
									if (!StringHelper.IsNullOrEmpty(attributeValue, false))
									{
										// Replaces any existing values of the attribute with this
										// single value.
										attr.Values = new List<object> { attributeValue };
									}
									else
									{
										attr.Values = new List<object> { propertiesList[sPropName].ToString() };
									}
								}
								else if (propertiesNames.Contains(sPropName.ToLower()))
								{
									string attributeValue = PubVariableEvaluator.EvaluateDmsVariables(propertiesList[sPropName].ToString(), vol, counter, logger, job);
									var attr = attributes.FirstOrDefault(a => a.AttributeType.Name.Equals(sPropName.ToLower()));
									if (!StringHelper.IsNullOrEmpty(attributeValue, false))
									{
										attr.Values = new List<object> { attributeValue };
									}
									else
									{
										attr.Values = new List<object> { propertiesList[sPropName].ToString() };
									}
								}
								else if (propertiesNames.Contains(sPropName.ToUpper()))
								{
									string attributeValue = PubVariableEvaluator.EvaluateDmsVariables(propertiesList[sPropName].ToString(), vol, counter, logger, job);
									var attr = attributes.FirstOrDefault(a => a.AttributeType.Name.Equals(sPropName.ToUpper()));
									if (!StringHelper.IsNullOrEmpty(attributeValue, false))
									{
										attr.Values = new List<object> { attributeValue };
									}
									else
									{
										attr.Values = new List<object> { propertiesList[sPropName].ToString() };
									}
								}
							}

							// The whole attribute list is written back, including attributes that
							// no list key touched.
							repository.ObjectSaveAttrChanges(pdfFile, attributes.Cast<DmsAttributeInfo>().ToList());
						}
					}
                }
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled) Log.Error("SetDmsProperties threw exception: ", ex);
                // A bare throw keeps the original stack trace for the caller.
                throw;
            }
        }

        #endregion
    }
}
