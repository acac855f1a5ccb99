/*
 * Runs the program's PDF jobs on sample files through PdfFiles.Container. The jobs build bookmarks
 * from a table-of-contents XML, convert bookmarks and links into the link manager's models, and
 * save and export annotations with custom fields as FDF and XFDF. TocGenerator exposes the
 * generator's static CurrentNode, which is set through For before PopulateBookmarksByTableInfo
 * runs. NamedNode supplies that node as a proxy that knows only its name. Results are read back
 * either with PDFsharp directly or by reopening the file through the library.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml;
using PdfSharp.Pdf.IO;
using Unity;
using ITableNode = VELTATIA.TRS.Common.Core.Interface.ITableNode;
using VELTATIA.TRS.Common.PDF.Interface;
using VELTATIA.TRS.Common.PDF.Interface.Enums;
using VELTATIA.TRS.Common.PDF.Logic;
using VELTATIA.TRS.Common.PDF.Vlm.Business;
using VELTATIA.TRS.Common.PDF.Vlm.Helpers;
using VELTATIA.TRS.Common.PDF.Vlm.Models;
using VELTATIA.TRS.Pub.Region.Core.Base.Logic;
using Xunit;

namespace Backend.Tests.Pdf
{
    /// <summary>
    /// The jobs that open PDF files, each run through the PDF library the way the program
    /// resolves it.
    /// </summary>
    public class PdfJobTests
    {
        /// <summary> Gives the table generator the node it reports on (a static of the generator). </summary>
        private class TocGenerator : TableGenerator
        {
            /// <summary>
            /// CurrentNode is static, so the value set here is shared by every generator instance
            /// until the next call.
            /// </summary>
            public static void For(ITableNode node) { CurrentNode = node; }
        }

        /// <summary> A table node that only has a name. </summary>
        public class NamedNode : DispatchProxy
        {
            /// <summary>
            /// Answers every ITableNode member. The Name getter returns a fixed text, other value
            /// types return their default, and everything else returns null.
            /// </summary>
            protected override object Invoke(MethodInfo method, object[] args)
            {
                if (method.Name == "get_Name") return "Table of Contents";
                // void is excluded because Activator cannot create an instance of it.
                return method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
            }
        }

        [Fact]
        public void TableOfContents_BookmarksFollowTheRowIndentsAndOpenAtTheTopOfTheTable()
        {
            IUnityContainer container = PdfFiles.Container();
            string path = PdfFiles.Write(PdfFiles.Folder(), 2, false);
            var table = new XmlDocument();
            // left-padding gives the nesting, so a row at 10 goes under the preceding row at 0.
            // The row with page 0 does not appear, while Module 2 names page 3 of a two-page file
            // and still becomes a bookmark.
            table.LoadXml("<table>" +
                "<row table-page-number='1' row-text='Module 1' left-padding='0'/>" +
                "<row table-page-number='1' row-text='1.1 Cover letter' left-padding='10'/>" +
                "<row table-page-number='2' row-text='1.2 Forms' left-padding='10'/>" +
                "<row table-page-number='0' row-text='(no page)' left-padding='10'/>" +
                "<row table-page-number='3' row-text='Module 2' left-padding='0'/></table>");
            // Sets the node before the generator is resolved and run.
            TocGenerator.For(DispatchProxy.Create<ITableNode, NamedNode>());

            IDocument document = container.Resolve<IDocument>();
            document.Open(path, out bool _);
            container.Resolve<TocGenerator>().PopulateBookmarksByTableInfo(document, table);
            document.Save();
            document.Close();

            var reread = PdfReader.Open(path, PdfDocumentOpenMode.Import);
            Assert.Equal(new[] { "Module 1", "Module 2" }, reread.Outlines.Select(item => item.Title));
            Assert.Equal(new[] { "1.1 Cover letter", "1.2 Forms" }, reread.Outlines[0].Outlines.Select(item => item.Title));
            IDocument opened = container.Resolve<IDocument>();
            opened.Open(path, out bool _);
            IAction action = opened.Bookmark.FirstChild.FirstChild.Action;
            Assert.Equal("GoTo", action.SubType);
            // The table's page numbers start at 1, so page 1 becomes destination 0.
            Assert.Equal("0", action.Destination);
            Assert.Equal("XYZ", action.Magnification);
            // The view opens at 7920000, the top of the 792-point page, at zoom 10000.
            Assert.Equal(7920000, action.ViewDestinationRectangle.top);
            Assert.Equal(10000, action.Zoom);
            opened.Close();
        }

        [Fact]
        public void TableOfContents_ARowLessIndentedThanTheIndentedFirstRowBecomesATopBookmark()
        {
            IUnityContainer container = PdfFiles.Container();
            string path = PdfFiles.Write(PdfFiles.Folder(), 1, false);
            var table = new XmlDocument();
            // The first row is indented 20 and the next only 10. A row left of the first row's
            // indent does not nest under it and is placed beside it.
            table.LoadXml("<table>" +
                "<row table-page-number='1' row-text='1.1 Cover letter' left-padding='20'/>" +
                "<row table-page-number='1' row-text='Module 2' left-padding='10'/></table>");
            TocGenerator.For(DispatchProxy.Create<ITableNode, NamedNode>());

            IDocument document = container.Resolve<IDocument>();
            document.Open(path, out bool _);
            container.Resolve<TocGenerator>().PopulateBookmarksByTableInfo(document, table);
            document.Save();
            document.Close();

            var reread = PdfReader.Open(path, PdfDocumentOpenMode.Import);
            Assert.Equal(new[] { "1.1 Cover letter", "Module 2" }, reread.Outlines.Select(item => item.Title));
        }

        [Fact]
        public void VlmBookmarkConversion_ReadsTitlesLevelsAndTargetPages()
        {
            IUnityContainer container = PdfFiles.Container();
            string path = PdfFiles.Write(PdfFiles.Folder(), 4, true);

            var titles = new List<(string title, int level, int page, int open)>();
            // DmsHelper opens the file as an IDocument2, which is disposed at the end of the using
            // block.
            using (IDocument2 document = container.Resolve<DmsHelper>().OpenDocument(path))
            {
                BookmarksConverter converter = container.Resolve<BookmarksConverter>();
                // Visits each bookmark before its children and takes siblings in order, so the
                // list follows the outline from top to bottom.
                void Walk(IBookmark parent)
                {
                    for (IBookmark item = parent.FirstChild; item != null; item = item.Next)
                    {
                        var info = converter.BuildLMBookmarkInfo(document, item, -1);
                        titles.Add((info.Title, info.LevelIndent, info.DestPage, info.IsOpen));
                        Walk(item);
                    }
                }
                Walk(document.Bookmark);
            }

            // Levels start at 0 and pages are zero-based. Only Module 1 reports open as 1, even
            // though the sections were also added with the open flag.
            Assert.Equal(new[] { ("Module 1", 0, 0, 1), ("1.1 Cover letter", 1, 1, 0), ("1.2 Forms", 1, 2, 0), ("Module 2", 0, 3, 0) }, titles);
        }

        [Fact]
        public void VlmLinks_ReadPageNamedWebAndFileTargetsAndTheWordUnderTheLink()
        {
            IUnityContainer container = PdfFiles.Container();
            string folder = PdfFiles.Folder();
            string path = PdfFiles.Write(folder, 4, true);

            var links = new List<(ActionInfo action, string word)>();
            using (IDocument2 document = container.Resolve<DmsHelper>().OpenDocument(path))
            {
                IPage page = document.GetPage(0);
                for (int index = 0; index < page.AnnotationCount; index++)
                {
                    IAnnotation link = page.GetAnnotation(index);
                    // GetLinkText gives the word under the link, and its second out value is not
                    // used.
                    LinkAnnotInfo.GetLinkText(page, link, out string word, out int _);
                    // The sample folder is passed along with each action.
                    links.Add((ActionHelper.GetActionInfo(document, link.Action, folder), word));
                }
            }

            Assert.Equal(4, links.Count);
            // PDFsharp wrote zoom 1.5 and top 700 points, and the model holds them as 15000 and
            // 7000000.
            Assert.Equal((ActionTypes.GoTo, 2, 15000, "Results"), (links[0].action.Action, links[0].action.DestPage, links[0].action.Zoom, links[0].word));
            Assert.Equal(7000000, links[0].action.ZoomRect.Top);
            // The named link keeps the name and resolves it to page 1 through the sample's name
            // tree.
            Assert.Equal(("Summary", 1, "Summary"), (links[1].action.NamedDestination, links[1].action.DestPage, links[1].word));
            Assert.Equal((ActionTypes.URI, "https://example.org/label"), (links[2].action.Action, links[2].action.DestFile));
            // For web and remote links, DestFile holds the address or the file name, and the
            // remote page stays 4 as written.
            Assert.Equal((ActionTypes.GoToR, "other.pdf", 4), (links[3].action.Action, links[3].action.DestFile, links[3].action.DestPage));
            // /NewWindow true becomes the NewWindow open type.
            Assert.Equal((int)VELTATIA.TRS.Common.PDF.Interface.Enums.EDLinkOpenWindowType.NewWindow, links[3].action.ActionProperties.OpenWindowType);
        }

        [Fact]
        public void VlmAnnotations_SavedAsFdfComeBackAsXfdfWithTheirCustomFields()
        {
            AnnotationUtil annotations = PdfFiles.Container().Resolve<AnnotationUtil>();
            string xfdf = "<?xml version='1.0' encoding='UTF-8'?><xfdf xmlns='http://ns.adobe.com/xfdf/' xml:space='preserve'><annots>" +
                "<square page='1' rect='100,200,300,400' color='#E44234' flags='print' name='a-1' title='anna' subject='Rectangle' creationdate=\"D:20240102030405+01'00'\"><contents>Check the dose</contents></square>" +
                "<text page='0' rect='10,10,30,30' name='a-2' title='ben' subject='Comment' creationdate=\"D:20240102030405+01'00'\"/>" +
                "</annots></xfdf>";
            // Custom fields are matched to annotations by comparing ID with the XFDF name
            // attribute.
            var custom = new List<VAnnoCustomInfo>
            {
                new VAnnoCustomInfo { ID = "a-1", GroupName = "Review", CreateBy = "Anna Smith", Username = "anna", IsPrivAnno = "0" },
                new VAnnoCustomInfo { ID = "a-2", GroupName = "Review", CreateBy = "Ben Jones", Username = "ben", AppName = "Viewer" }
            };

            // The second custom list is empty, and the call returns an empty private path
            // alongside the path of the written FDF.
            Assert.True(annotations.SaveFDFAnnotation(xfdf, "", custom, new List<VAnnoCustomInfo>(), "pdf-tests", out string fdfPath, out string privatePath));
            Assert.Equal("", privatePath);
            byte[] fdf = File.ReadAllBytes(fdfPath);
            // The bytes are read before the file is deleted, and only those bytes are used from
            // here on.
            annotations.DeleteFDFFile(fdfPath);

            string exported = annotations.ExportAnnoXml(fdf, out List<VAnnoCustomInfo> read);
            // PageNumber is one more than the XFDF page attribute, so 1 becomes "2" and 0 becomes
            // "1". An IsPrivAnno left unset reads back as empty.
            Assert.Equal(new[] { ("a-1", "Anna Smith", "0", "2"), ("a-2", "Ben Jones", "", "1") }, read.Select(item => (item.ID, item.CreateBy, item.IsPrivAnno, item.PageNumber)));
            Assert.Equal("Viewer", read[1].AppName);
            var xml = new XmlDocument();
            xml.LoadXml(exported);
            XmlNode square = xml.DocumentElement.GetElementsByTagName("annots")[0].FirstChild;
            // The square keeps its zero-based page, along with its name, subject, colour and
            // flags.
            Assert.Equal(("square", "1", "a-1", "Rectangle", "#E44234", "print"), (square.Name, square.Attributes["page"].Value, square.Attributes["name"].Value, square.Attributes["subject"].Value, square.Attributes["color"].Value, square.Attributes["flags"].Value));
            // The contents element carries the XFDF namespace declaration explicitly in the inner
            // XML.
            Assert.Contains("<contents xmlns=\"http://ns.adobe.com/xfdf/\">Check the dose</contents>", square.InnerXml);
        }
    }
}
