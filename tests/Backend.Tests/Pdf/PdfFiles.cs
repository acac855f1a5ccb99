/*
 * Builds the inputs of the PDF tests. Container maps the library's interfaces to their classes and
 * initializes the library before handing the container out, and each Resolve then gives a new
 * object because no lifetime is registered. Folder makes a unique, empty temporary directory on
 * each call. Write draws plain letter pages with PDFsharp and saves them under a unique name. When
 * asked, it also adds four link annotations, a one-entry named-destination tree and a two-level
 * outline, using Action and AddLink.
 */
using System;
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Annotations;
using Unity;
using VELTATIA.TRS.Common.PDF.Interface;
using VELTATIA.TRS.Common.PDF.Library;

namespace Backend.Tests.Pdf
{
    /// <summary>
    /// Sample PDF files written with PDFsharp itself (not through the library stand-in), and the
    /// container the jobs resolve the PDF library from, mapped as the program maps it.
    /// </summary>
    internal static class PdfFiles
    {
        public static IUnityContainer Container()
        {
            var container = new UnityContainer();
            container.RegisterType<ILibrary, Library>();
            container.RegisterType<IDocument, Document>();
            // IDocument and IDocument2 map to the same class, so a job asking for either one gets
            // a Document.
            container.RegisterType<IDocument2, Document>();
            container.RegisterType<IText, PdfText>();
            container.RegisterType<IFdfDocument2, FdfDocument>();
            // Initialize runs before the container is returned, so every test resolves from an
            // initialized library.
            container.Resolve<ILibrary>().Initialize();
            return container;
        }

        public static string Folder()
        {
            // A new GUID folder on each call keeps the saved files of separate tests apart.
            string folder = Path.Combine(Path.GetTempPath(), "pdf-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Letter pages "Page 1" ... with, on page 1, links: to page 3 (XYZ), to the named
        /// destination "Summary" (page 2), to a web page and to another file (go-to remote, page 5),
        /// each over a word; and two levels of bookmarks.
        /// </summary>
        public static string Write(string folder, int pages, bool withLinksAndBookmarks)
        {
            // The library is initialized before PDFsharp draws anything, even when Write runs
            // without Container.
            new Library().Initialize();
            var document = new PdfDocument();
            var font = new XFont("Arial", 12);
            for (int index = 0; index < pages; index++)
            {
                PdfPage page = document.AddPage();
                // Letter size, 612 by 792 points.
                page.Width = XUnit.FromPoint(612);
                page.Height = XUnit.FromPoint(792);
                using (XGraphics graphics = XGraphics.FromPdfPage(page))
                {
                    // XGraphics measures y downward from the top, so the baseline at 72 lies at
                    // 720 in PDF coordinates. The text tests look for Page 1 there.
                    graphics.DrawString($"Page {index + 1}", font, XBrushes.Black, 72, 72);
                    if (index == 0 && withLinksAndBookmarks)
                    {
                        // Results lands at 648 and Summary at 576 in PDF coordinates, under the
                        // first two links.
                        graphics.DrawString("Results", font, XBrushes.Blue, 72, 144);
                        graphics.DrawString("Summary", font, XBrushes.Black, 72, 216);
                    }
                }
            }
            if (withLinksAndBookmarks)
            {
                // The first link goes to page 2 with XYZ at left 0, top 700 and zoom 1.5. The jobs
                // report these as top 7000000 and zoom 15000.
                PdfPage first = document.Pages[0];
                // PDF rectangles run upwards: y 648 is 144 points below the top.
                AddLink(document, first, new PdfRectangle(new XPoint(70, 640), new XPoint(130, 656)),
                    Action(document, "/GoTo", "/D", new PdfArray(document, document.Pages[2].Reference, new PdfName("/XYZ"), new PdfReal(0), new PdfReal(700), new PdfReal(1.5))));
                // The second link spans y 568 to 584 over Summary and names the destination
                // instead of giving a page.
                AddLink(document, first, new PdfRectangle(new XPoint(70, 568), new XPoint(140, 584)),
                    Action(document, "/GoTo", "/D", new PdfString("Summary")));
                // The web link covers an area with no text.
                AddLink(document, first, new PdfRectangle(new XPoint(300, 100), new XPoint(400, 120)),
                    Action(document, "/URI", "/URI", new PdfString("https://example.org/label")));
                // The remote go-to names the file in /F, gives the page as the plain integer 4
                // with Fit, and asks for a new window.
                PdfDictionary remote = Action(document, "/GoToR", "/F", new PdfString("other.pdf"));
                remote.Elements["/D"] = new PdfArray(document, new PdfInteger(4), new PdfName("/Fit"));
                remote.Elements.SetBoolean("/NewWindow", true);
                AddLink(document, first, new PdfRectangle(new XPoint(300, 200), new XPoint(400, 220)), remote);

                // Summary points at page 1 with FitH and a top of 500.
                var summary = new PdfArray(document, document.Pages[1].Reference, new PdfName("/FitH"), new PdfReal(500));
                var tree = new PdfDictionary(document);
                // This is a name-tree leaf, where /Names holds key and value in turn; here it is
                // the single pair Summary and its destination.
                tree.Elements["/Names"] = new PdfArray(document, new PdfString("Summary"), summary);
                var names = new PdfDictionary(document);
                names.Elements["/Dests"] = tree;
                document.Internals.Catalog.Elements["/Names"] = names;

                // Module 1 opens on page 0 and holds the two sections on pages 1 and 2. Module 2
                // points at the last page and is closed.
                PdfOutline module = document.Outlines.Add("Module 1", document.Pages[0], true);
                module.Outlines.Add("1.1 Cover letter", document.Pages[1], true);
                module.Outlines.Add("1.2 Forms", document.Pages[2], true);
                document.Outlines.Add("Module 2", document.Pages[pages - 1], false);
            }
            string path = Path.Combine(folder, Guid.NewGuid().ToString("N") + ".pdf");
            document.Save(path);
            return path;
        }

        /// <summary>
        /// Builds an action dictionary holding its /S type and one entry under the given key.
        /// </summary>
        private static PdfDictionary Action(PdfDocument document, string type, string key, PdfItem value)
        {
            var action = new PdfDictionary(document);
            action.Elements.SetName("/S", type);
            action.Elements[key] = value;
            return action;
        }

        private static void AddLink(PdfDocument document, PdfPage page, PdfRectangle rect, PdfDictionary action)
        {
            var link = new PdfDictionary(document);
            // Registering the link as an indirect object first gives it the Reference that is
            // appended to /Annots below.
            document.Internals.AddObject(link);
            link.Elements.SetName("/Type", "/Annot");
            link.Elements.SetName("/Subtype", "/Link");
            link.Elements.SetRectangle("/Rect", rect);
            link.Elements["/A"] = action;
            PdfArray annots = page.Elements.GetArray("/Annots");
            // A page without annotations has no /Annots array yet, so one is created and set on
            // the page.
            if (annots == null)
            {
                annots = new PdfArray(document);
                page.Elements["/Annots"] = annots;
            }
            annots.Elements.Add(link.Reference);
        }
    }
}
