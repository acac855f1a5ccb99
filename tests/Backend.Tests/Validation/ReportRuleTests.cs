/*
 * ReportJob's report building runs over a small hand-written report whose rules name either
 * methods of SubmissionRules or job-log messages. Each test then reads the result attribute that a
 * rule received. A subclass overriding GetReportDocument shows which template file a section
 * report asks for, without reading the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Logging.Interface;
using VELTATIA.TRS.Job.Logic;
using VELTATIA.TRS.Validation.Core.Base;
using Xunit;

namespace Backend.Tests.Validation
{
    public class ReportRuleTests
    {
        // The rules a region hands the report job: each looks at the submission and returns true
        // when the submission breaks it.
        public class SubmissionRules
        {
            // A small submission: two leaves, one of them without a checksum.
            private static readonly XmlDocument Submission = Load(
                "<ectd><m1><leaf ID=\"a\" xlink:href=\"m1/eu/cover.pdf\" checksum=\"0cc175b9c0f1b6a831c399e269772661\" xmlns:xlink=\"http://www.w3c.org/1999/xlink\"/>" +
                "<leaf ID=\"b\" xlink:href=\"m1/eu/form.pdf\" xmlns:xlink=\"http://www.w3c.org/1999/xlink\"/></m1></ectd>");

            /// <summary>
            /// All leaf hrefs in the sample are lower case, so this returns false and rule 1.1
            /// passes.
            /// </summary>
            public bool HrefsAreLowerCase(XmlElement rule, IDictionary<string, List<IProcessLog>> logs, Func<IJobLogEntry, string> describe)
            {
                // The arguments are ignored, and only the fixed submission is checked.
                return Leaves().Any(l => l.GetAttribute("xlink:href") != l.GetAttribute("xlink:href").ToLowerInvariant());
            }

            public bool EveryLeafHasAChecksum(XmlElement rule, IDictionary<string, List<IProcessLog>> logs, Func<IJobLogEntry, string> describe)
            {
                // Leaf b has no checksum attribute, and GetAttribute gives an empty string for it,
                // so this returns true and rule 1.2 fails.
                return Leaves().Any(l => string.IsNullOrEmpty(l.GetAttribute("checksum")));
            }

            private static IEnumerable<XmlElement> Leaves() => Submission.GetElementsByTagName("leaf").Cast<XmlElement>();
        }

        private static XmlDocument Load(string xml)
        {
            var document = new XmlDocument();
            document.LoadXml(xml);
            return document;
        }

        private static XmlElement Rule(XmlDocument report, string id) =>
            (XmlElement)report.SelectSingleNode($"//validation[@id='{id}']");

        private static XmlDocument Evaluate()
        {
            var report = Load(
                "<report><validations>" +
                "<validation id=\"1.1\" severity=\"Error\"><validator type=\"method\">HrefsAreLowerCase</validator></validation>" +
                "<validation id=\"1.2\" severity=\"Error\"><validator type=\"method\">EveryLeafHasAChecksum</validator></validation>" +
                "<validation id=\"1.3\" severity=\"Warning\"><validator type=\"log\">Error.Leaf.FileNotFound</validator></validation>" +
                "</validations></report>");
            // CallMethodHandler names the class whose methods the "method" validators call by
            // name. BuildReport writes each result onto the validation elements of this same
            // document, which is then returned.
            new ReportJob { CallMethodHandler = typeof(SubmissionRules) }
                .BuildReport((XmlElement)report.SelectSingleNode("/report/validations"));
            return report;
        }

        // The template document a section report would load, named after the file it was asked for.
        public class TemplateNamingReportJob : ReportJob
        {
            /// <summary>
            /// Returning the requested file name instead of file content lets the test see which
            /// template the job chose.
            /// </summary>
            public override XmlDocument GetReportDocument(string fileName, bool isXML) => Load($"<template file=\"{fileName}\"/>");
        }

        [Fact]
        public void ASectionReportTakesItsProfilesTemplateFromBesideTheProgram()
        {
            string id = "profile-" + Guid.NewGuid().ToString("N");
            string folder = Path.Combine(Path.GetDirectoryName(typeof(ReportJob).Assembly.Location), "ValidationReport");
            Directory.CreateDirectory(folder);
            // A real file is written under the profile's name and deleted in finally, even if the
            // assertion fails. The GUID keeps it apart from any real profile.
            File.WriteAllText(Path.Combine(folder, id + " - Report Template.xml"), "<report/>");
            try
            {
                // _jobOptions is set directly, so the profile id alone decides the file name asked
                // for.
                var job = new TemplateNamingReportJob { _jobOptions = new JobOptions { ProfileXmlId = id } };
                Assert.Equal(id + " - Report Template.xml", job.GetReportTemplateXmlSection().DocumentElement.GetAttribute("file"));
            }
            finally
            {
                File.Delete(Path.Combine(folder, id + " - Report Template.xml"));
            }
        }

        [Fact]
        public void RuleTheSubmissionKeepsPasses()
        {
            var report = Evaluate();

            Assert.Equal("Pass", Rule(report, "1.1").GetAttribute("result"));
            // A passed rule has its validator element removed from the report.
            Assert.Null(Rule(report, "1.1").SelectSingleNode("validator"));
        }

        [Fact]
        public void RuleTheSubmissionBreaksFails()
        {
            Assert.Equal("Fail", Rule(Evaluate(), "1.2").GetAttribute("result"));
        }

        [Fact]
        public void LogRuleWithoutItsMessageInTheJobLogPasses()
        {
            // No job log exists here, so Error.Leaf.FileNotFound is never found and the warning
            // rule passes.
            Assert.Equal("Pass", Rule(Evaluate(), "1.3").GetAttribute("result"));
        }
    }
}
