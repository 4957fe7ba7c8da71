/*
 * Checks sharing a song or a repertoire as plain text, as an import code, as a TXT file and as a
 * PDF, the refusal when storage cannot be used, and importing songs and repertoires from pasted
 * codes. Shares are read from the lines the Share stub prints: text shares carry the shared text,
 * file shares the full path, which the tests then open, reading PDFs with PdfPig. Import tests put
 * text on the clipboard with the clip command, paste it and press import. Passos supplies
 * ready-made command runs and the song codes.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Repertorio.Tests
{
    public class CompartilharTests
    {
        /// <summary>
        /// Joins every word of every page with single spaces, so PDF line breaks and layout vanish
        /// and the asserts compare space-separated word runs.
        /// </summary>
        static string TextoDoPdf(string caminho)
        {
            using var pdf = UglyToad.PdfPig.PdfDocument.Open(caminho);
            return string.Join(" ", pdf.GetPages().SelectMany(p => p.GetWords()).Select(w => w.Text));
        }

        /// <summary>
        /// Takes the path printed after the file-share marker, up to the end of that line.
        /// </summary>
        static string Arquivo(string tela) => Regex.Match(tela, @"\[compartilhar arquivo\] (.+)").Groups[1].Value;

        [Fact]
        public void CompartilharMusicaDaLetraEDaCifra()
        {
            var telefone = new Telefone();
            var abrir = new[] { "tap btnQueryAll", "type txtTrecho o barco dorme", "tap btnBuscaTexto", "row 0", "tap btnVer 0" };
            // On the lyrics page the four share buttons run in turn; the TXT asks about the
            // translation and gets yes, the PDF gets no.
            var tela = telefone.Usar(abrir, "tap 1) Texto", "tap 2) L&C", "tap 4) TXT", "yes", "tap 3) PDF", "no");

            Assert.Contains("[compartilhar texto] Canção da Maré\n\nEstrela do Cais\n\nJúlia Amaral\n\nO barco dorme junto ao cais", tela.Depois("tap 1) Texto"));
            // The L&C button shares the song's code, the same text as Passos.Mare.
            Assert.Contains("[compartilhar texto] " + Passos.Mare, tela.Depois("tap 2) L&C"));
            Assert.Contains("alerta: Tradução | Incluir a tradução da letra?", tela.Depois("tap 4) TXT"));
            var txt = Arquivo(tela.Depois("yes"));
            // TXT files go to the cache folder under the phone's data folder, named after the song
            // title with its spaces kept.
            Assert.Equal(Path.Combine(telefone.Dados, "cache", "Canção da Maré.txt"), txt);
            var conteudo = File.ReadAllText(txt);
            Assert.Contains("Júlia Amaral\n\nO barco dorme junto ao cais", conteudo);
            Assert.Contains("TRADUÇÃO\n\nThe boat sleeps beside the pier", conteudo);
            var pdf = Arquivo(tela.Depois("no"));
            // The PDF name puts underscores where the title has spaces.
            Assert.EndsWith("Canção_da_Maré.pdf", pdf);
            var texto = TextoDoPdf(pdf);
            Assert.Contains("Canção da Maré Estrela do Cais Júlia Amaral O barco dorme junto ao cais a lua acende", texto);
            // Answering no kept the English translation out of the PDF.
            Assert.DoesNotContain("boat", texto);

            // Same phone, same song, now on the Cifra tab: the text, TXT and PDF shares carry the
            // chord sheet, while L&C still shares the song code.
            var cifra = telefone.Usar(abrir, "tab 1", "tap 1) Texto", "tap 2) L&C", "tap 4) TXT", "tap 3) PDF");
            Assert.Contains("[compartilhar texto] Canção da Maré\n\nEstrela do Cais\n\nJúlia Amaral\n\nE A D G B E\n\n\nTom Original\n\nC            G\nO barco dorme", cifra.Depois("tap 1) Texto"));
            Assert.Contains("[compartilhar texto] " + Passos.Mare, cifra.Depois("tap 2) L&C"));
            Assert.Contains("Tom Original\n\nC            G\nO barco dorme", File.ReadAllText(Arquivo(cifra.Depois("tap 4) TXT"))));
            Assert.Contains("E A D G B E Tom Original C G O barco dorme junto ao cais Am F a lua", TextoDoPdf(Arquivo(cifra.Depois("tap 3) PDF"))));

            // This song has no translation, so TXT and PDF are written at once without the
            // translation question; its file name is the same for TXT and PDF and for the lyrics
            // and chord tabs.
            var barra = telefone.Usar("tap btnQueryAll", "type txtTrecho trago o teu sorriso", "tap btnBuscaTexto", "row 0", "tap btnVer 0", "tap 4) TXT", "tap 3) PDF", "tab 1", "tap 4) TXT");
            var idaVolta = Path.Combine(telefone.Dados, "cache", "Ida-Volta");
            Assert.Equal(idaVolta + ".txt", Arquivo(barra.Depois("tap 4) TXT")));
            Assert.Equal(idaVolta + ".pdf", Arquivo(barra.Depois("tap 3) PDF")));
            Assert.Equal(idaVolta + ".txt", Arquivo(barra.Depois("tap 4) TXT", 2)));
        }

        [Fact]
        public void SemPermissaoDeArmazenamentoNadaEGravado()
        {
            var telefone = new Telefone();
            // A plain file is put where the cache folder goes before any command runs; the TXT
            // share then asks for storage permission, and declining shares nothing.
            File.WriteAllText(Path.Combine(telefone.Dados, "cache"), "");
            var tela = telefone.Usar("tap btnQueryAll", "type txtTrecho ponte de madeira", "tap btnBuscaTexto", "row 0", "tap btnVer 0", "tap 4) TXT", "no");

            Assert.Contains("alerta: Storage Permissão", tela.Depois("tap 4) TXT"));
            var negado = tela.Depois("no");
            Assert.Contains("alerta: Permissão não concedida | Você ainda não permitiu o uso da memória interna", negado);
            Assert.DoesNotContain("[compartilhar", negado);
        }

        /// <summary>
        /// An object[] because the run mixes Passos command runs with plain commands; it creates a
        /// repertoire with two songs and opens its share options.
        /// </summary>
        static readonly object[] showDeSabado =
        {
            Passos.CriarRepertorio("Show de Sábado"), Passos.Adicionar("ponte de madeira"), Passos.Adicionar("o barco dorme"),
            "menu 3", "row 0", "tap ShareRep 0"
        };

        [Fact]
        public void CompartilharRepertorio()
        {
            var tela = new Telefone().Usar(showDeSabado, "tap btnPDF", "tap btnTXT", "tap btnTexto", "tap btnLC");

            // Shared list text: name, creation date and time, an optional blank line, then
            // numbered title - artist lines in repertoire order.
            var lista = @"Show de Sábado\n\d\d/\d\d/\d{4} \d\d:\d\d:\d\d\n\n?1\) Ponte de Madeira - Lia Serrano\n2\) Canção da Maré - Estrela do Cais";
            Assert.Matches(@"Show de Sábado \d\d/\d\d/\d{4} \d\d:\d\d:\d\d 1\) Ponte de Madeira - Lia Serrano 2\) Canção da Maré - Estrela do Cais", TextoDoPdf(Arquivo(tela.Depois("tap btnPDF"))));
            Assert.Matches(lista, File.ReadAllText(Arquivo(tela.Depois("tap btnTXT"))));
            Assert.Matches(@"\[compartilhar texto\] " + lista, tela.Depois("tap btnTexto"));
            // L&C shares the repertoire as JSON: name, creation date, and the songs with artist,
            // author, title, full path and an order starting at 1.
            Assert.Matches(@"\[compartilhar texto\] \{""Nome"":""Show de Sábado"",""DataCriacao"":""[^""]+"",""MusicasList"":\[\{""Artista"":""Lia Serrano"",""Autor"":"""",""Musica"":""Ponte de Madeira"",""MusicaFull"":""lia-serrano/ponte-de-madeira"",""Ordem"":1\},\{""Artista"":""Estrela do Cais""",
                tela.Depois("tap btnLC"));

            var telefone = new Telefone();
            // A slash in the repertoire name becomes a hyphen in the file name: Show 12/05 gives
            // Show 12-05.txt.
            var comBarra = telefone.Usar(Passos.CriarRepertorio("Show 12/05"), "menu 3", "row 0", "tap ShareRep 0", "tap btnTXT").Depois("tap btnTXT");
            Assert.Equal(Path.Combine(telefone.Dados, "cache", "Show 12-05.txt"), Arquivo(comBarra));
        }

        [Fact]
        public void ImportarRepertorioDeOutroTelefone()
        {
            // The code is made on one phone and imported on a fresh one.
            var codigo = Regex.Match(new Telefone().Usar(showDeSabado, "tap btnLC").Depois("tap btnLC"), @"\[compartilhar texto\] (.+)").Groups[1].Value;
            // Import runs three times: with an empty box, with text that is not a code, then with
            // the real code.
            var tela = new Telefone().Usar("menu 4", "tap btnAdicionarMusica", "tap btnImportar", "clip nada disso", "tap btnPaste", "tap btnImportar",
                "clip " + codigo, "tap btnPaste", "tap btnImportar", "menu 3", "row 0", "tap btnVerRep 0", "row 1", "tap btnVer 1");

            Assert.Contains("(Cole aqui o código do Repertório! vermelho)", tela.Depois("tap btnImportar"));
            Assert.Contains("[toast] Código de repertório inválido!", tela.Depois("tap btnImportar", 2));
            Assert.Contains("[toast] Repertório importado!", tela.Depois("tap btnImportar", 3));
            Assert.Matches(@"linha 0:\n  Show de Sábado\n  \d\d/", tela.Depois("menu 3"));
            // The imported repertoire keeps its order and numbering, and its second song opens
            // with its lyrics.
            Assert.Contains("==== Show de Sábado\nlinha 0:\n  1 (tamanho 16)\n  Lia Serrano\n  Ponte de Madeira\nlinha 1:\n  2 (tamanho 16)\n  Estrela do Cais\n  Canção da Maré", tela.Depois("tap btnVerRep 0"));
            Assert.Contains("O barco dorme junto ao cais", tela.Depois("tap btnVer 1"));
        }

        [Fact]
        public void ImportarMusicaPeloCodigo()
        {
            // Four imports: empty box, Mare's code, the same code again, then JSON with only a
            // Nome field.
            var tela = new Telefone().Usar("menu 2", "tap btnAdicionarMusica", "tap btnImportar", "clip " + Passos.Mare, "tap btnPaste", "tap btnImportar",
                "tap btnImportar", "clip {\"Nome\":\"não é música\"}", "tap btnPaste", "tap btnImportar",
                "menu 1", "row 0", "tap btnVer 0", "tab 1");

            Assert.Contains("(Cole aqui o código da música! vermelho)", tela.Depois("tap btnImportar"));
            var importada = tela.Depois("tap btnImportar", 2);
            // Importing a song fetches it from the service by its full path.
            Assert.Contains("[serviço] /musica?full=estrela-do-cais%2Fcancao-da-mare", importada);
            Assert.Contains("[toast] Música importada!", importada);
            Assert.Contains("[toast] Você já baixou essa música!", tela.Depois("tap btnImportar", 3));
            Assert.Contains("[toast] Código de música inválido!", tela.Depois("tap btnImportar", 4));
            Assert.Contains("linha 0:\n  Estrela do Cais\n  Canção da Maré", tela.Depois("menu 1"));
            // Once imported, the song opens from local data with no service call, with its
            // translation and its chord sheet.
            var aberta = tela.Depois("tap btnVer 0") + tela.Depois("tab 1");
            Assert.DoesNotContain("[serviço]", aberta);
            Assert.Contains("O barco dorme junto ao cais", aberta);
            Assert.Contains("[btnTraduzir]", aberta);
            Assert.Contains("E A D G B E\nCapo: \nTom Original\nC            G", aberta);
        }
    }
}
