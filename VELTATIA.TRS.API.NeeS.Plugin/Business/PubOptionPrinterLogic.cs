/*
 * Loads a publication's printer settings into a PrinterOptionModel for the page and writes the
 * edited model back. InitializePrinterOptionData reads the stored PrinterOptions, turns the string
 * weights into decimals and replaces missing text values with empty strings; GetPrinterOptionData
 * only awaits it. SavePrintOption copies every model field onto the publication's existing
 * PrinterOptions, turns the decimals back into strings, and then checks the length of the options
 * XML. Failures while saving are logged and rethrown. The dictionaries hold the fixed choice lists
 * for the page's option fields.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.API.NeeS.Plugin.Models;
using log4net;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.NeeS.Plugin.Business
{
    /// <summary>
    /// Keeps no per-publication state; every method receives the publication it works on as an
    /// argument.
    /// </summary>
    public class PubOptionPrinterLogic: Business.BaseNeeSLogic
    {
        #region Static Fields
        /// <summary>
        /// Only SavePrintOption writes to this logger; the loading path turns its conversion
        /// failures into zero and logs nothing.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion
        #region Properties

        public PubOptionPrinterLogic()
        {
        }

        /// <summary>
        /// Option lists for the printer page; the first entry of each is the default choice.
        /// </summary>
        public readonly Dictionary<int, string> XRXVersion = new Dictionary<int, string>()
        {
            {0, "Default"},
            {1, "001.0201"},
            {2, "001.0300"}
        };

        public readonly Dictionary<int, string> JDFSchema = new Dictionary<int, string>()
        {
            {0, "Default"},
            {1, "1.4"},
            {2, "1.3"},
            {3, "Legacy"}
        };

        public readonly Dictionary<int, string> XPIFDTD = new Dictionary<int, string>()
        {
            {0, "Default"},
            {1, "xpif-v02062.dtd"},
            {2, "xpif-v02052.dtd"}
        };

        public readonly Dictionary<int, string> HoleType = new Dictionary<int, string>()
        {
            {0, "Default"},
            {1, "2 Hole, R2m-DIN"},
            {2, "2 Hole, R2m-ISO"},
            {3, "3 Hole, R3I-US"},
            {4, "4 Hole, R4m-DIN-A4"},
            {5, "4 Hole, R4m-DIN-A5"}
        };

        /// <summary>
        /// This is the only list whose first entry spells out what its default means: the output
        /// width plus half an inch.
        /// </summary>
        public readonly Dictionary<int, string> TabWidth = new Dictionary<int, string>()
        {
            {0, "Default (Output width + .5)"},
            {1, "LTR + .5 inches"},
            {2, "A4 + .5 inches"},
            {3, "A3 + .5 inches"}
        };

        public readonly Dictionary<int, string> TabCut = new Dictionary<int, string>()
        {
            {0, "Default"},
            {1, "Pre Cut Tabs"},
            {2, "Full Cut Tabs"}
        };

        /// <summary>
        /// Nine colours in all, keyed 0 to 8, with key 0 as the default.
        /// </summary>
        public readonly Dictionary<int, string> TabColor = new Dictionary<int, string>()
        {
            {0, "Default"},
            {1, "White"},
            {2, "Red"},
            {3, "Orange"},
            {4, "Yellow"},
            {5, "Green"},
            {6, "Blue"},
            {7, "Violet"},
            {8, "Magenta"}
        };

        #endregion

        #region Methods

        /// <summary>
        /// 取得Printer Option 頁面的資訊
        /// </summary>
        /// <param name="publication">目前選擇Publication</param>
        /// <returns>回傳值 PrinterOptionModel</returns>
        public async System.Threading.Tasks.Task<PrinterOptionModel> GetPrinterOptionData(IPublication publication)
        {

            // The initializer returns a finished model, so wrapping it again in Task.FromResult
            // adds no asynchronous work.
            return await System.Threading.Tasks.Task.FromResult(await InitializePrinterOptionData(publication));
        }

        /// <summary>
        /// 初始化Printer Option 頁面的資訊
        /// </summary>
        /// <param name="publication">目前選擇Publication</param>
        /// <returns>回傳值 PrinterOptionModel</returns>
        public async System.Threading.Tasks.Task<PrinterOptionModel> InitializePrinterOptionData(IPublication publication)
        {
            // When PrinterOptions is null, every field keeps its default: zero weights, empty
            // strings and false flags.
            var pOption = publication.PrinterOptions;

            // Weights are decimals because the model takes decimals, while the stored options keep
            // them as strings.
            decimal coverWeight = 0.0m;             /// Cover Weight
            bool drilled = false;                   /// Drilled
            var holeType = String.Empty;            /// Hole Type
            var jdfSchema = String.Empty;           /// JDF Schema
            decimal publicationWeight = 0.0m;       /// Publication Weight
            decimal slipWeight = 0.0m;              /// Slip Weight
            var tabColor = string.Empty;            /// TabColor
            var tabCut = string.Empty;              /// TabCut
            decimal tabWeight = 0.0m;               /// TabWeight
            var tabWidth = string.Empty;            /// TabWidth
            var useAgent = false;                   /// UseAgent
            var xpifDTD = String.Empty;             /// XPIFDTD
            var XrxVersion = String.Empty;          /// XRXVersion

            if (pOption != null)
            {
                // UseAgent and Drilled are plain booleans, so they are copied without a null
                // check.
                useAgent = pOption.UseAgent;

                // Each text option is copied only when it is not null, so the model gets an empty
                // string instead of null for these fields.
                if (pOption.XRXVersion != null)
                {
                    XrxVersion = pOption.XRXVersion;
                }

                // Weights are stored as strings; a value that cannot be converted becomes zero
                // instead of failing the page load.
                if (pOption.CoverWeight != null)
                {
                    try
                    {
                        // Conversion uses the current culture; for example, "2.5" gives 2.5m where
                        // "." is the decimal separator, while a value such as "heavy" throws and
                        // the catch sets 0.
                        coverWeight = Convert.ToDecimal(pOption.CoverWeight);
                    }
                    catch
                    {
                        coverWeight = 0.0m;
                    }
                }
                if (pOption.HoleType != null)
                {
                    holeType = pOption.HoleType;
                }

                if (pOption.JdfSchema != null)
                {
                    jdfSchema = pOption.JdfSchema;
                }

                if (pOption.PublicationWeight != null)
                {
                    try
                    {
                        // Same rule as the cover weight: an unreadable value becomes 0.
                        publicationWeight = Convert.ToDecimal(pOption.PublicationWeight);
                    }
                    catch
                    {
                        publicationWeight = 0.0m;
                    }
                }

                if (pOption.SlipWeight != null)
                {
                    try
                    {
                        // Same fallback to 0 for a slip weight that cannot be parsed.
                        slipWeight = Convert.ToDecimal(pOption.SlipWeight);
                    }
                    catch
                    {
                        slipWeight = 0.0m;
                    }
                }
                if (pOption.XPIFDTD != null)
                {
                    xpifDTD = pOption.XPIFDTD;
                }

                if (pOption.TabWeight != null)
                {
                    try
                    {
                        // Same fallback to 0 for the tab weight.
                        tabWeight = Convert.ToDecimal(pOption.TabWeight);
                    }
                    catch
                    {
                        tabWeight = 0.0m;
                    }
                }
                if (pOption.TabWidth != null)
                {
                    tabWidth = pOption.TabWidth;
                }

                if (pOption.TabCut != null)
                {
                    tabCut = pOption.TabCut;
                }

                if (pOption.TabColor != null)
                {
                    tabColor = pOption.TabColor;
                }

                drilled = pOption.Drilled;
            }

            // Arguments are passed by position, so their order must match the PrinterOptionModel
            // constructor; swapping two decimals or two strings would still compile but would put
            // values into the wrong fields.
            return await System.Threading.Tasks.Task.FromResult(new PrinterOptionModel(
                coverWeight,
                 drilled,
                 holeType,
                 jdfSchema,
                 publicationWeight,
                 slipWeight,
                 tabColor,
                 tabCut,
                 tabWeight,
                 tabWidth,
                 useAgent,
                 xpifDTD,
                 XrxVersion));
        }

        /// <summary>
        /// 儲存Printer Option頁面的資料
        /// </summary>
        /// <param name="publication">目前選擇Publication</param>
        /// <param name="printerOption">PrinterOption頁面的資訊</param>
        public void SavePrintOption(ref IPublication publication, PrinterOptionModel printerOption)
        {
            try
            {
                // Unlike the loader, this path expects PrinterOptions to exist; if it is null, the
                // resulting exception is logged and rethrown by the catch below.
                publication.PrinterOptions.UseAgent = printerOption.UseAgent;
                publication.PrinterOptions.XRXVersion = printerOption.XRXVersion;
                publication.PrinterOptions.JdfSchema = printerOption.JdfSchema;
                publication.PrinterOptions.XPIFDTD = printerOption.XPIFDTD;
                // Weights are written back as strings using the current culture's decimal format.
                publication.PrinterOptions.PublicationWeight = printerOption.PublicationWeight.ToString();
                publication.PrinterOptions.TabWeight = printerOption.TabWeight.ToString();
                publication.PrinterOptions.CoverWeight = printerOption.CoverWeight.ToString();
                publication.PrinterOptions.SlipWeight = printerOption.SlipWeight.ToString();
                publication.PrinterOptions.Drilled = printerOption.Drilled;
                // The text options are stored exactly as the page sent them; nothing here checks
                // them against the dictionaries above.
                publication.PrinterOptions.HoleType = printerOption.HoleType;
                publication.PrinterOptions.TabColor = printerOption.TabColor;
                publication.PrinterOptions.TabCut = printerOption.TabCut;
                publication.PrinterOptions.TabWidth = printerOption.TabWidth;
                // The size is checked only after all fields are assigned, so an oversized result
                // throws, but the new values already stay on the publication.
                if (publication.PrinterOptions.GetOptionsXml().Length > 4000)
                {
                    // This exception is thrown inside the try, so it goes through the catch below
                    // and is logged like any other failure before it reaches the caller.
                    throw new InvalidOperationException("Please make sure that printer options are no more than 4000 bytes.");
                }
            }
            catch (Exception ex)
            {
                Log.Error("SavePrintOption throw error: ", ex);
                // Rethrowing with a bare throw keeps the original exception and its stack trace
                // for the caller.
                throw;
            }
        }

        #endregion
    }
}
