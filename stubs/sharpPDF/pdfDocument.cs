// Stand-in for the sharpPDF library: a document of pages holding JPEG images, written through the PDFsharp package.
using System.Collections.Generic;
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace sharpPDF
{
    /// <summary>
    /// The pages added, written as a PDF by createPDF. Sizes and positions are in points, from
    /// the page's bottom-left corner.
    /// </summary>
    public class pdfDocument
    {
        private readonly string _title;
        private readonly string _author;
        private readonly List<pdfPage> _pages = new List<pdfPage>();

        public pdfDocument(string title, string author)
        {
            _title = title;
            _author = author;
        }

        public pdfPage addPage(int height, int width)
        {
            pdfPage page = new pdfPage(height, width);
            _pages.Add(page);
            return page;
        }

        public void createPDF(string outputFile)
        {
            using (PdfDocument document = new PdfDocument())
            {
                document.Info.Title = _title;
                document.Info.Author = _author;

                foreach (pdfPage page in _pages)
                {
                    PdfPage target = document.AddPage();
                    target.Width = XUnit.FromPoint(page.width);
                    target.Height = XUnit.FromPoint(page.height);

                    using (XGraphics graphics = XGraphics.FromPdfPage(target))
                    {
                        foreach (pdfPage.Image image in page.images)
                        {
                            using (XImage xImage = XImage.FromStream(new MemoryStream(image.jpeg)))
                            {
                                graphics.DrawImage(xImage, image.x, page.height - image.y - image.height, image.width, image.height);
                            }
                        }
                    }
                }

                document.Save(outputFile);
            }
        }
    }

    /// <summary>
    /// A page and the images placed on it.
    /// </summary>
    public class pdfPage
    {
        public readonly int height;
        public readonly int width;
        internal readonly List<Image> images = new List<Image>();

        internal struct Image
        {
            public byte[] jpeg;
            public int x, y, height, width;
        }

        internal pdfPage(int height, int width)
        {
            this.height = height;
            this.width = width;
        }

        public void addImage(byte[] jpeg, int x, int y, int height, int width)
        {
            images.Add(new Image { jpeg = jpeg, x = x, y = y, height = height, width = width });
        }
    }
}
