// Stand-in for Syncfusion's PDF library (not served here): the members the app calls, written
// through PdfPig with DejaVu Sans (Debian's fonts-dejavu-core), so accented letters survive.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Syncfusion.Pdf.Graphics;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Writer;

namespace Syncfusion.Pdf
{
    public class PdfDocument : IDisposable
    {
        public PdfPageCollection Pages { get; } = new PdfPageCollection();

        /// <summary>
        /// Writes every page; text drawn with Paginate goes on to new pages when it runs past
        /// the bottom.
        /// </summary>
        public void Save(Stream stream)
        {
            var builder = new PdfDocumentBuilder();
            var fonte = builder.AddTrueTypeFont(File.ReadAllBytes("/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf"));
            foreach (var pagina in Pages.Lista)
            {
                var atual = builder.AddPage(PdfPage.Largura, PdfPage.Altura);
                foreach (var (elemento, area, formato) in pagina.Textos)
                {
                    double y = area.Top;
                    foreach (var linha in Linhas(atual, elemento, area.Width, fonte))
                    {
                        if (y + elemento.Font.Size > area.Bottom && y > area.Top && formato?.Layout == PdfLayoutType.Paginate)
                        {
                            atual = builder.AddPage(PdfPage.Largura, PdfPage.Altura);
                            y = area.Top;
                        }
                        y += elemento.Font.Size * 1.2;
                        if (linha.Length > 0)
                        {
                            atual.AddText(linha, elemento.Font.Size, new PdfPoint(PdfPage.Margem + area.Left, PdfPage.Altura - PdfPage.Margem - y), fonte);
                        }
                    }
                }
            }
            var bytes = builder.Build();
            stream.Write(bytes, 0, bytes.Length);
        }

        static IEnumerable<string> Linhas(PdfPageBuilder pagina, PdfTextElement elemento, float largura, PdfDocumentBuilder.AddedFont fonte)
        {
            foreach (var paragrafo in elemento.Text.Replace("\r", "").Split('\n'))
            {
                var linha = "";
                foreach (var palavra in paragrafo.Split(' '))
                {
                    var tentativa = linha.Length == 0 ? palavra : linha + " " + palavra;
                    if (linha.Length > 0 && Largura(pagina, tentativa, elemento.Font.Size, fonte) > largura)
                    {
                        yield return linha;
                        tentativa = palavra;
                    }
                    linha = tentativa;
                }
                yield return linha;
            }
        }

        static double Largura(PdfPageBuilder pagina, string texto, float tamanho, PdfDocumentBuilder.AddedFont fonte)
        {
            var letras = pagina.MeasureText(texto, tamanho, new PdfPoint(0, 0), fonte);
            return letras.Count == 0 ? 0 : letras.Max(l => l.EndBaseLine.X);
        }

        /// <summary>
        /// Empty here; in Syncfusion, Close ends the document and, with completely true, frees its
        /// resources.
        /// </summary>
        public void Close(bool completely)
        {
        }

        public void Dispose()
        {
        }
    }

    public class PdfPageCollection
    {
        internal List<PdfPage> Lista { get; } = new List<PdfPage>();

        public PdfPage Add()
        {
            var pagina = new PdfPage();
            Lista.Add(pagina);
            return pagina;
        }
    }

    public class PdfPage
    {
        internal const float Largura = 595, Altura = 842, Margem = 40;

        internal List<(PdfTextElement, RectangleF, PdfLayoutFormat)> Textos { get; } = new List<(PdfTextElement, RectangleF, PdfLayoutFormat)>();

        public SizeF GetClientSize() => new SizeF(Largura - 2 * Margem, Altura - 2 * Margem);
    }
}

namespace Syncfusion.Pdf.Graphics
{
    public enum PdfFontFamily
    {
        Helvetica,
        Courier,
        TimesRoman
    }

    public enum PdfLayoutType
    {
        Paginate,
        OnePage
    }

    public abstract class PdfFont
    {
        protected PdfFont(float size)
        {
            Size = size;
        }

        public float Size { get; }
    }

    /// <summary>
    /// Every family is drawn with DejaVu Sans here.
    /// </summary>
    public class PdfStandardFont : PdfFont
    {
        public PdfStandardFont(PdfFontFamily fontFamily, float size) : base(size)
        {
        }
    }

    public class PdfLayoutFormat
    {
        public PdfLayoutType Layout { get; set; }
    }

    public class PdfTextElement
    {
        public PdfTextElement(string text, PdfFont font)
        {
            Text = text;
            Font = font;
        }

        public string Text { get; }

        public PdfFont Font { get; }

        /// <summary>
        /// Only records the text for Save to lay out, and returns nothing, unlike Syncfusion, whose
        /// Draw lays the text out at once and returns a layout result telling where it ended.
        /// </summary>
        public void Draw(PdfPage page, RectangleF layoutRectangle, PdfLayoutFormat format)
        {
            page.Textos.Add((this, layoutRectangle, format));
        }
    }
}
