/*
 * Drives a scripted phone through song search by typed and spoken text, the lyrics page, the chord
 * page and songs the service cannot serve. Each test hands Telefone.Usar a run of commands (taps,
 * typing, row picks, tabs, sliders, waits) and then reads, through Depois, the screen text that
 * followed a given command, using the second argument to pick its second or later use. The last
 * test points the phone at a local HttpListener that answers with canned JSON, so the search
 * returns songs whose page fails or whose lyrics are empty.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace Repertorio.Tests
{
    public class BuscaTests
    {
        /// <summary>
        /// Shared opening run: list all, search for the phrase, pick the first row and open it; two
        /// tests start from this lyrics page.
        /// </summary>
        static readonly string[] buscarPonte = { "tap btnQueryAll", "type txtTrecho ponte de madeira", "tap btnBuscaTexto", "row 0", "tap btnVer 0" };

        [Fact]
        public void BuscaPorTrechoListaAMusicaOuDizQueNaoAchou()
        {
            var tela = new Telefone().Usar("tap btnQueryAll", "tap btnBuscaTexto", "type txtTrecho LUA ACENDE o mar",
                "tap btnBuscaTexto", "type txtTrecho nenhuma letra diz isso", "tap btnBuscaTexto");

            // The first search runs with the text box still empty, so it must neither call the
            // service nor show a list.
            Assert.DoesNotContain("[serviço]", tela.Depois("tap btnBuscaTexto"));
            Assert.DoesNotContain("linha 0:", tela.Depois("tap btnBuscaTexto"));
            // Mixed-case words still match, and the txtTrecho field coming right after row 0 shows
            // that this phrase yields exactly one row.
            Assert.Contains("linha 0:\n  Estrela do Cais\n  Canção da Maré\n<txtTrecho", tela.Depois("tap btnBuscaTexto", 2));
            var semNada = tela.Depois("tap btnBuscaTexto", 3);
            Assert.Contains("Nenhuma música encontrada!", semNada);
            Assert.DoesNotContain("linha 0:", semNada);
        }

        [Fact]
        public void BuscaPorVozEscreveOQueOuviuEBusca()
        {
            // The say command sets what speech recognition hears; the voice button writes it into
            // txtTrecho and runs the same search.
            var depois = new Telefone().Usar("tap btnQueryAll", "say ponte de madeira", "tap btnBuscaVoz").Depois("tap btnBuscaVoz");

            Assert.Contains("<txtTrecho: ponte de madeira>", depois);
            Assert.Contains("linha 0:\n  Lia Serrano\n  Ponte de Madeira", depois);
        }

        [Fact]
        public void PaginaDaLetraFonteTraducaoYoutubeERolagem()
        {
            var tela = new Telefone().Usar("tap btnQueryAll", "type txtTrecho o barco dorme", "tap btnBuscaTexto", "row 0", "tap btnVer 0",
                "tap lblLetra", "tap btnFontUp", "tap btnFontDown", "tap btnFontDown", "tap btnTraduzir", "tap btnYoutube", "slide _Slider 30");

            var letra = tela.Depois("tap btnVer 0");
            // The Letra tab is marked as the current one among the three tabs.
            Assert.Contains("==== Letra\nabas: 0 Letra * | 1 Cifra | 2 Metrônomo", letra);
            Assert.Contains("Canção da Maré\nEstrela do Cais\nJúlia Amaral\nO barco dorme junto ao cais", letra);
            Assert.Contains("[btnTraduzir]", letra);
            Assert.Contains("junto ao cais", tela.Depois("tap lblLetra"));
            // Font steps are one point: one step up gives 15, then two down give 15 - 1 - 1 = 13,
            // so the starting size is 14.
            Assert.Contains("quero navegar (tamanho 15)", tela.Depois("tap btnFontUp"));
            Assert.Contains("quero navegar (tamanho 13)", tela.Depois("tap btnFontDown", 2));
            // Translating replaces the original lines with the English ones rather than adding
            // them.
            Assert.Contains("The boat sleeps beside the pier", tela.Depois("tap btnTraduzir"));
            Assert.DoesNotContain("O barco dorme", tela.Depois("tap btnTraduzir"));
            Assert.Contains("[navegador] https://www.youtube.com/watch?v=Xq7mRt2LpQ0", tela.Depois("tap btnYoutube"));
            // Sliding _Slider to 30 reaches the end of the song and shows the toast.
            Assert.Contains("[toast] Chegou ao final da música!", tela.Depois("slide _Slider 30"));

            // A song with no translation gets no translate button.
            var semTraducao = new Telefone().Usar(buscarPonte).Depois("tap btnVer 0");
            Assert.Contains("Atravessei a ponte de madeira", semTraducao);
            Assert.DoesNotContain("btnTraduzir", semTraducao);
        }

        [Fact]
        public void PaginaDaCifraMudaOTomEAbreODicionario()
        {
            var tela = new Telefone().Usar(buscarPonte, "tab 1", "tap lblCifra", "tap btnTomUp", "tap btnTomDown", "tap btnTomDown", "tap btnDicionario");

            var cifra = tela.Depois("tab 1");
            // Chord page header: tuning, capo 3, the current key, then each chord line above its
            // lyric line.
            Assert.Contains("D A D G B E\nCapo: 3\nTom Original\nD          A\nAtravessei a ponte de madeira\nBm              G", cifra);
            // Each key step moves every chord by one semitone, counted in halves: one up turns D
            // into D# and A into A#; two down from there give -1, so C# and G#.
            Assert.Contains("1/2 semitons\nD#         A#\nAtravessei", tela.Depois("tap btnTomUp"));
            Assert.Contains("-1/2 semitons\nC#         G#\nAtravessei", tela.Depois("tap btnTomDown", 2));
            // The dictionary lists the chords of the transposed song, here one semitone down, each
            // with its fingering.
            Assert.Contains("==== (MusicaDicionario)\nC#: x46664\nG#: 466544\nA#m: x13321\nF#: 244322\nG#7: 464544", tela.Depois("tap btnDicionario"));

            var quatroAbaixo = new[] { "tap lblCifra" }.Concat(Enumerable.Repeat("tap btnTomDown", 4));
            // Twelve downward taps in groups of four separated by waits, then one up; the twelfth
            // tap is refused with a toast and the up tap lands on -10, so the floor is -11
            // semitones.
            var limite = new Telefone().Usar(buscarPonte, "tab 1", quatroAbaixo, "wait 5", quatroAbaixo, "wait 5", quatroAbaixo, "tap btnTomUp");
            Assert.Contains("[toast] Não há mais tons inferiores!", limite.Depois("tap btnTomDown", 12));
            Assert.Contains("-10/2 semitons\n", limite.Depois("tap btnTomUp"));

            // A song with no chord sheet shows its heading, a not-found message and no dictionary
            // button.
            var semCifra = new Telefone().Usar("tap btnQueryAll", "type txtTrecho o café esfria", "tap btnBuscaTexto", "row 0", "tap btnVer 0", "tab 1").Depois("tab 1");
            Assert.Contains("Café com Chuva\nOs Lampiões\nRui Tavares\nCifra não encontrada!", semCifra);
            Assert.DoesNotContain("btnDicionario", semCifra);
        }

        [Fact]
        public void MusicaQueNaoCarregaOuNaoTemLetraEUmToast()
        {
            // Binding a TcpListener to port 0 gets a free port from the system; it is stopped at
            // once so the HttpListener can take that same port.
            var porta = new TcpListener(IPAddress.Loopback, 0);
            porta.Start();
            var endereco = $"http://127.0.0.1:{((IPEndPoint)porta.LocalEndpoint).Port}/";
            porta.Stop();
            using var servico = new HttpListener();
            servico.Prefixes.Add(endereco);
            servico.Start();
            new Thread(() =>
            {
                while (servico.IsListening)
                {
                    HttpListenerContext c;
                    try
                    {
                        // A failing GetContext makes the thread return instead of crashing it; the
                        // loop also ends once the listener stops listening.
                        c = servico.GetContext();
                    }
                    catch (HttpListenerException)
                    {
                        return;
                    }
                    // /busca returns two hits; the song request for the instrumental one gets a
                    // song with empty lyrics, and every other request gets 404 with an empty
                    // object, so the first hit cannot load.
                    var busca = c.Request.Url.AbsolutePath == "/busca";
                    var instrumental = c.Request.Url.Query.Contains("instrumental");
                    var corpo = Encoding.UTF8.GetBytes(busca ? "{\"response\":{\"docs\":[{\"art\":\"Ninguém\",\"txt\":\"Sumiu\",\"imu\":1,\"full_txt\":\"ninguem/sumiu\"},{\"art\":\"Ninguém\",\"txt\":\"Instrumental\",\"imu\":1,\"full_txt\":\"ninguem/instrumental\"}]}}"
                        : instrumental ? "{\"musicas\":[{\"nome\":\"Instrumental\",\"artista\":\"Ninguém\",\"letra\":\"\"}]}" : "{}");
                    try
                    {
                        c.Response.StatusCode = busca || instrumental ? 200 : 404;
                        c.Response.OutputStream.Write(corpo);
                        c.Response.Close();
                    }
                    catch (HttpListenerException)
                    {
                        // the host has gone: this answer ends here
                    }
                }
            }) { IsBackground = true }.Start();

            var telefone = new Telefone();
            // Servicos sends the phone's service calls to the local server.
            telefone.Servicos = endereco;
            var tela = telefone.Usar("tap btnQueryAll", "type txtTrecho sumiu", "tap btnBuscaTexto", "row 0", "tap btnVer 0",
                "row 1", "tap btnVer 1", "tap 1) Texto", "tap 4) TXT");

            // The song that gets 404 shows a toast and stays on the search page with no popup.
            var depois = tela.Depois("tap btnVer 0");
            Assert.Contains("[toast] ", depois);
            Assert.Contains("==== Buscar Músicas", depois);
            Assert.DoesNotContain("popup:", depois);
            // The empty-lyrics song opens a Letra page with no buttons, and both share options
            // refuse with a toast.
            var semLetra = tela.Depois("tap btnVer 1");
            Assert.Contains("==== Letra", semLetra);
            Assert.DoesNotContain("[btn", semLetra);
            Assert.Contains("[toast] Não há música para compartilhar!", tela.Depois("tap 1) Texto"));
            Assert.Contains("[toast] Não há música para compartilhar!", tela.Depois("tap 4) TXT"));
        }
    }
}
