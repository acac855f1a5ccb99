/*
 * Compiles the Thai regional part of a submission. After the base compile, the regional XML
 * document is loaded. When section compiling is on and no regional file exists in the DMS, the
 * envelope and m1-th elements get an empty default namespace: the markup is rewritten and
 * reloaded. Any failure in that rewrite surfaces as a generic exception.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using System;

namespace VELTATIA.TRS.eCTD.Region.Thailand.Base.Logic
{
    /// <summary>
    /// Loads the Xml file as the root element for Regional Info.
    /// </summary>
    public class Compiler : Core.Base.Logic.Compiler
    {
        public Compiler(IApplicationBase application, ISubmission submission, IXmlSubmission xmlSubmission)
            : base(application, submission, xmlSubmission)
        {

        }

        public override void CompileRegional()
        {
            base.CompileRegional();
            RegionalXmlDocument.Load();
            if (IsCompileSection && (RegionalXmlDocument.DmsFile == null || !RegionalXmlDocument.DmsFile.Exists))
            {
                try
                {
                    string xml = RegionalXmlDocument.Handle.InnerXml;
                    // Plain string replacement, so only tags written exactly as "<envelope>" and
                    // "<m1-th>", with no attributes, are changed.
                    xml = xml.Replace("<envelope>", "<envelope xmlns=\"\">");
                    xml = xml.Replace("<m1-th>", "<m1-th xmlns=\"\">");
                    RegionalXmlDocument.Handle.LoadXml(xml);
                }
                catch (Exception)
                {
                    throw new Exception("An error occurs while loading Xml file.");
                }
            }
        }

    }
}
