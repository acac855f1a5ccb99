/*
 * Checks how the import engine classifies a DMS file from its name alone: the extension decides
 * ImportType and whether IsValidImport holds. Setting Publication before ImportType is read turns
 * an IXP3 into the template kind. Import throws until both Publication and StandardDoc are set,
 * and then still refuses an eCTD index. The last case asks Ixp3Common directly whether a node
 * cover page element is dropped for a plain PDF publication.
 */
using System;
using System.Xml;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Pub.Framework.Interface.Enums;
using VELTATIA.TRS.Pub.Framework.Logic;
using VELTATIA.TRS.Pub.Main.Logic;
using VELTATIA.TRS.Pub.Main.Logic.ImportEngine;
using VELTATIA.TRS.WCF.DMS.Domain;
using Xunit;

namespace Backend.Tests.Pub
{
    /// <summary>
    /// The import engine the NeeS import dialog checks a chosen file with and the import worker
    /// runs: the file's name picks the reader, a template publication makes an IXP3 a template
    /// import, and a file no reader takes is no import.
    /// </summary>
    public class ImportEngineTests
    {
        /// <summary>
        /// Builds the engine the first four cases use, so only the file name differs between them.
        /// The full path is the publications share folder with the name appended. ImportEngineLogic
        /// is assigned in the initializer, so no container is involved.
        /// </summary>
        private static ImportEngine Engine(string name)
        {
            return new ImportEngine(new DmsFile { Name = name, FullPath = @"\\dms\Publications\" + name }) { ImportEngineLogic = new ImportEngineLogic() };
        }

        [Theory]
        [InlineData("index.xml", ImportType.eCTD)]
        [InlineData("Pub.ixp", ImportType.VELVOVO20)]
        [InlineData("Pub.ixp3", ImportType.VELVOVO30)]
        public void TheFileNamePicksTheReader(string name, ImportType expected)
        {
            var engine = Engine(name);

            Assert.Equal(expected, engine.ImportType);
            Assert.True(engine.IsValidImport());
        }

        [Fact]
        public void AnIxp3IntoATemplatePublicationIsATemplateImport()
        {
            var engine = Engine("Pub.ixp3");
            // A bare Publication is enough to change the result for the same file name.
            engine.Publication = new Publication();

            Assert.Equal(ImportType.VELVOVO30Template, engine.ImportType);
        }

        [Fact]
        public void AFileNoReaderTakesIsNoImport()
        {
            Assert.False(Engine("Pub.pdf").IsValidImport());
        }

        [Fact]
        public void AnEctdIndexIsNotReadIntoAPublicationAndAnUninitializedImportRunsNothing()
        {
            var engine = Engine("index.xml");
            // At this point neither Publication nor StandardDoc is set, so Import fails as an
            // invalid operation before the file kind counts.
            Assert.Throws<InvalidOperationException>(() => engine.Import());

            engine.Publication = new Publication();
            engine.StandardDoc = new StandardDoc();
            Assert.Throws<NotSupportedException>(() => engine.Import());
        }

        [Fact]
        public void APlainPdfPublicationLeavesOutTheNodeCoverPagesOfTheFile()
        {
            var publication = new Publication { PubOptions = new PubOptions { OutputType = OutputType.Plain_PDF } };
            var node = new XmlDocument();
            node.LoadXml("<Node type='NodeCoverPage' documentKey='7'/>");

            // FilterNode gets the root element of a one-node fragment; a true result means the
            // node is left out under the Plain_PDF output type set in the publication's options.
            Assert.True(new Ixp3Common(new StandardDoc(), null, publication, ImportType.VELVOVO30, DocImportType.DOC).FilterNode(node.DocumentElement));
        }
    }
}
