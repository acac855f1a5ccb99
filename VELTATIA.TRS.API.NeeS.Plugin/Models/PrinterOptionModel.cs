/*
 * Holds printer settings. They come either from values already typed by the caller or from an
 * IPrinterOptions, whose weight strings are parsed into decimals. Neither constructor sets
 * printType or IsChange, so those keep their defaults until set directly.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Pub.Main.Base;

namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class PrinterOptionModel
    {
        public decimal CoverWeight { get; set; }
        public bool Drilled { get; set; }
        public string HoleType { get; set; }
        public string JdfSchema { get; set; }
        public decimal PublicationWeight { get; set; }
        public decimal SlipWeight { get; set; }
        public string TabColor { get; set; }
        public string TabCut { get; set; }
        public decimal TabWeight { get; set; }
        public string TabWidth { get; set; }
        public bool UseAgent { get; set; }
        public string XPIFDTD { get; set; }
        public string XRXVersion { get; set; }
        public PrinterType printType { get; set; }
        public bool IsChange { get; set; }
        public PrinterOptionModel()
        {

        }
        /// <summary>
        /// Takes the weights as decimals, so no parsing happens here.
        /// </summary>
        public PrinterOptionModel(decimal coverWeight, bool drilled, string holeType, string jdfSchema, decimal publicationWeight, decimal slipWeight, string tabColor, string tabCut, decimal tabWeight, string tabWidth, bool useAgent, string xpifdtd, string xrxVersion)
        {
            this.CoverWeight = coverWeight;
            this.Drilled = drilled;
            this.HoleType = holeType;
            this.JdfSchema = jdfSchema;
            this.PublicationWeight = publicationWeight;
            this.SlipWeight = slipWeight;
            this.TabColor = tabColor;
            this.TabCut = tabCut;
            this.TabWeight = tabWeight;
            this.TabWidth = tabWidth;
            this.UseAgent = useAgent;
            this.XPIFDTD = xpifdtd;
            this.XRXVersion = xrxVersion;
        }

        /// <summary>
        /// printerOption must not be null; every property is read from it without a check.
        /// </summary>
        public PrinterOptionModel(IPrinterOptions printerOption)
        {
            // The four weights arrive as text and go through TryParse, so a missing or malformed
            // weight becomes 0 instead of throwing.
            this.CoverWeight = TryParse(printerOption.CoverWeight);
            this.Drilled = printerOption.Drilled;
            this.HoleType = printerOption.HoleType;
            this.JdfSchema = printerOption.JdfSchema;
            this.PublicationWeight = TryParse(printerOption.PublicationWeight);
            this.SlipWeight = TryParse(printerOption.SlipWeight);
            this.TabColor = printerOption.TabColor;
            this.TabCut = printerOption.TabCut;
            this.TabWeight = TryParse(printerOption.TabWeight);
            this.TabWidth = printerOption.TabWidth;
            this.UseAgent = printerOption.UseAgent;
            this.XPIFDTD = printerOption.XPIFDTD;
            this.XRXVersion = printerOption.XRXVersion;
        }

        /// <summary>
        /// The success flag of decimal.TryParse is ignored. When parsing fails, number is left at
        /// 0, so null, "" or "abc" all return 0. Parsing follows the current culture, so the same
        /// text can produce different numbers under different culture settings.
        /// </summary>
        private decimal TryParse(string value)
        {
            decimal number;
            decimal.TryParse(value, out number);
            return number;
        }
    }
}
