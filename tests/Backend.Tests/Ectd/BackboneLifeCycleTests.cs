/*
 * Tests how eCTD backbone leaves are read from and written to an index.xml. Each test parses XML
 * with XmlDocument and wraps each leaf element in an XmlElement and a LeafElement. The tests then
 * check the operation, href, title and id, and the sequence and leaf id taken from modified-file.
 * Writes through a LeafElement change the underlying XmlDocument, so re-reading its OuterXml shows
 * them. Other tests cover checksum comparison, picking one of several namesake elements, and the
 * copy folder of an XmlSubmission. Their dependencies are Fake objects whose callbacks answer only
 * the member names they test and return null for everything else.
 */
using System;
using System.Linq;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Logging.Interface;
using VELTATIA.TRS.Common.Logging.LogEntry;
using VELTATIA.TRS.eCTD.Core.Base.Xml;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using VELTATIA.TRS.Job.Logic;
using Xunit;
using static Backend.Tests.Dms.FileBaseCacheTests;
using IFile = VELTATIA.TRS.eCTD.Core.Interface.Dms.IFile;
using IJob = VELTATIA.TRS.Job.Interface.IJob;
using INode = VELTATIA.TRS.eCTD.Core.Interface.Agents.INode;
using SystemXml = System.Xml;

namespace Backend.Tests.Ectd
{
    public class BackboneLifeCycleTests
    {
        // A small index.xml of sequence 0002: one new leaf, one that appends to and one that
        // replaces a leaf of sequence 0001, and one that deletes a leaf of sequence 0000.
        private const string Backbone =
            "<ectd:ectd xmlns:ectd=\"http://www.ich.org/ectd\" xmlns:xlink=\"http://www.w3c.org/1999/xlink\">" +
            "<m1-administrative-information-and-prescribing-information>" +
            "<leaf ID=\"id-new\" operation=\"new\" xlink:href=\"m1/eu/cover.pdf\" checksum=\"aa\" checksum-type=\"md5\"><title>Cover</title></leaf>" +
            "<leaf ID=\"id-app\" operation=\"append\" xlink:href=\"m1/eu/form.pdf\" modified-file=\"../0001/index.xml#id-form\"><title>Form</title></leaf>" +
            "<leaf ID=\"id-rep\" operation=\"replace\" xlink:href=\"m1/eu/pi.pdf\" modified-file=\"../0001/index.xml#id-pi\"><title>PI</title></leaf>" +
            "<leaf ID=\"id-del\" operation=\"delete\" modified-file=\"../0000/index.xml#id-old\"><title>Old</title></leaf>" +
            "</m1-administrative-information-and-prescribing-information></ectd:ectd>";

        /// <summary>
        /// Returns the parsed document with one LeafElement per leaf element, in document order, so
        /// index i follows the order of the leaves in the XML; each wrapper is built with a null
        /// owning document.
        /// </summary>
        private static (SystemXml.XmlDocument, LeafElement[]) Read(string xml)
        {
            var document = new SystemXml.XmlDocument();
            document.LoadXml(xml);
            var leaves = document.GetElementsByTagName("leaf").Cast<SystemXml.XmlElement>()
                .Select(e => new LeafElement(new XmlElement(null, e))).ToArray();
            return (document, leaves);
        }

        /// <summary>
        /// The four leaves of Backbone come back as New, Append, Replace and Delete in that order,
        /// and the first leaf's href, title text and ID attribute are read as written.
        /// </summary>
        [Fact]
        public void LeavesAreReadWithTheirOperationHrefAndTitle()
        {
            var (_, leaves) = Read(Backbone);

            Assert.Equal(new[] { Operation.New, Operation.Append, Operation.Replace, Operation.Delete }, leaves.Select(l => l.Operation).ToArray());
            Assert.Equal("m1/eu/cover.pdf", leaves[0].HRef);
            Assert.Equal("Cover", leaves[0].Title);
            Assert.Equal("id-new", leaves[0].Id);
        }

        /// <summary>
        /// The sequence is the folder named in modified-file, so '../0001/index.xml#id-form' gives
        /// 0001, and the part after '#' is the leaf id, 'id-pi' for the replace leaf; the new leaf
        /// has no modified-file and gives null.
        /// </summary>
        [Fact]
        public void ModifiedLeafIsFoundBySequenceAndLeafId()
        {
            var (_, leaves) = Read(Backbone);

            Assert.Null(leaves[0].GetModifiedSequence());
            Assert.Equal("0001", leaves[1].GetModifiedSequence());
            Assert.Equal("id-pi", leaves[2].GetModifiedFileId(null));
            Assert.Equal("0000", leaves[3].GetModifiedSequence());
        }

        /// <summary>
        /// Setting Operation and ModifiedFile on the wrapper rewrites the attributes of the
        /// XmlDocument itself: its serialized text holds operation="replace", and a fresh parse
        /// reads Replace and sequence 0001.
        /// </summary>
        [Fact]
        public void LifeCycleChangeIsWrittenBackToTheBackbone()
        {
            var (document, leaves) = Read(Backbone);

            leaves[0].Operation = Operation.Replace;
            leaves[0].ModifiedFile = "../0001/index.xml#id-cover";

            var (_, reread) = Read(document.OuterXml);
            Assert.Contains("operation=\"replace\"", document.OuterXml);
            Assert.Equal(Operation.Replace, reread[0].Operation);
            Assert.Equal("0001", reread[0].GetModifiedSequence());
        }

        // The backbone gives the cover's checksum in lower-case hex, the stored file the same one
        // in upper case: the intact file is not reported.
        [Fact]
        public void AChecksumThatDiffersOnlyInLetterCaseMatchesTheStoredFile()
        {
            var (xml, _) = Read(Backbone);
            // These fakes answer only the chain document, Settings, Job, Options, with
            // CheckChecksum set to true.
            var job = Fake<IJob>.Create((m, a) => m.Name == "get_Options" ? new JobOptions { CheckChecksum = true } : null);
            var settings = Fake<IConfigurationSettings>.Create((m, a) => m.Name == "get_Job" ? job : null);
            var document = Fake<IXmlDocument>.Create((m, a) => m.Name == "get_Settings" ? settings : null);
            // The wrapped element is the first leaf, whose checksum attribute is 'aa', while the
            // DMS file reports length 1 and checksum 'AA'.
            var leaf = new LeafElement(new XmlElement(document, (SystemXml.XmlElement)xml.GetElementsByTagName("leaf")[0]))
            {
                GetLogMessages = new Lazy<ILogMessages>(() => new LogMessages()),
                DmsFile = Fake<IFile>.Create((m, a) => m.Name == "get_Length" ? 1L : m.Name == "get_Checksum" ? "AA" : null)
            };
            // Counts calls to the logger's Error method; the callback returns the new count for
            // Error and null for any other member.
            int errors = 0;

            leaf.ValidateChecksum(null, Fake<ILogger>.Create((m, a) => m.Name == "Error" ? ++errors : null));

            Assert.Equal(0, errors);
        }

        /// <summary>
        /// 'rename' is no known operation and the second leaf has no operation attribute; both read
        /// as NotSpecified.
        /// </summary>
        [Fact]
        public void UnknownOperationIsNotSpecified()
        {
            var (_, leaves) = Read("<ectd><leaf operation=\"rename\"/><leaf/></ectd>");

            Assert.All(leaves, l => Assert.Equal(Operation.NotSpecified, l.Operation));
        }

        /// <summary>
        /// The two m3-2-s children differ only in their substance attribute. SelectNode, given a
        /// detached m3-2-s with substance b, returns the wrapper of the second child, which is
        /// checked by comparing its Handle with the raw element.
        /// </summary>
        [Fact]
        public void NamesakeFoldersAreToldApartByTheirAttributes()
        {
            var (tree, _) = Read("<m3><m3-2-s substance=\"a\"/><m3-2-s substance=\"b\"/></m3>");
            var (other, _) = Read("<m3-2-s substance=\"b\"/>");

            var picked = ((INode)new XmlElement(null, tree.DocumentElement)).SelectNode(new XmlElement(null, other.DocumentElement));

            Assert.Same(tree.DocumentElement.ChildNodes[1], ((XmlElement)picked).Handle);
        }

        // With copying on, sequence 0002 read from the folder of application "app" is copied to
        // the copy path, then the application's name, then the sequence's.
        [Fact]
        public void TheCopyFolderOfASequenceReadFromItsFolderIsNamedByItsApplicationAndItself()
        {
            // Fake paths whose one-argument Combine appends '/' and that argument, so combining
            // "copy" with "app" and then "0002" has FullName "copy/app/0002".
            IDirectoryPath PathOf(string fullName) => Fake<IDirectoryPath>.Create((m, a) =>
                m.Name == "Combine" && a.Length == 1 ? PathOf(fullName + "/" + a[0]) : m.Name == "get_FullName" ? fullName : null);
            var settings = Fake<IConfigurationSettings>.Create((m, a) =>
                m.Name == "get_CopyFile" ? true : m.Name == "get_DmsCopyPath" ? PathOf("copy") : null);
            var application = Fake<IXmlApplication>.Create((m, a) =>
                m.Name == "get_Name" ? "app" : m.Name == "get_Settings" ? settings : null);
            IDirectoryPath created = null;
            IDirectory folder = null;
            // folder is declared first because the callback returns it. The callback records its
            // second argument as the created path and returns the folder itself, so the test can
            // compare SubmissionFolder by identity.
            folder = Fake<IDirectory>.Create((m, a) => { created = (IDirectoryPath)a[1]; return folder; });

            var submission = new XmlSubmission(application, "0002") { CreateDmsDirectory = () => folder };

            Assert.Same(folder, submission.SubmissionFolder);
            Assert.Equal("copy/app/0002", created.FullName);
        }
    }
}
