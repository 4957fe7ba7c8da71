/*
 * Checks repertoires and downloaded songs: creating, filtering and deleting repertoires, adding a
 * song to one, listing and filtering downloaded songs, opening, removing and reordering a
 * repertoire's songs, and playing a whole repertoire with or without chords. Lists are read from
 * the linha n: blocks on screen; a repertoire's songs show their position, at size 16, above
 * artist and title. Several tests build their data with Passos runs that import songs, create a
 * repertoire or add a searched song to it.
 */
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace Repertorio.Tests
{
    public class RepertorioTests
    {
        [Fact]
        public void CriarFiltrarEApagarRepertorios()
        {
            // Tries an empty name first, then creates Ensaio and Show de Sábado, filters, clears
            // the filter and deletes the first row.
            var tela = new Telefone().Usar("menu 3", "tap btnAdicionarRepertorio", "tap btnNovoRepertorio", "type txtRepNovo Ensaio",
                "tap btnNovoRepertorio", "type txtRepNovo Show de Sábado", "tap btnNovoRepertorio", "tap btnEsconderStackNovoRep",
                "tap btnBuscarrepertorio", "type txtRepBusca sh", "type txtRepBusca zz", "type txtRepBusca ", "row 0", "tap btnErase 0", "yes");

            // An empty name only marks the box red: no toast and no repertoire.
            var vazio = tela.Depois("tap btnNovoRepertorio");
            Assert.Contains("(Digite o nome do repertório vermelho)", vazio);
            Assert.DoesNotContain("[toast]", vazio);
            Assert.DoesNotContain("linha 0:", vazio);
            Assert.Contains("[toast] Repertório criado!", tela.Depois("tap btnNovoRepertorio", 2));
            // Repertoires are listed in creation order, each with its date and time.
            Assert.Matches(@"linha 0:\n  Ensaio\n  \d\d/\d\d/\d{4} \d\d:\d\d:\d\d\nlinha 1:\n  Show de Sábado\n", tela.Depois("tap btnNovoRepertorio", 3));
            // The filter ignores case: sh matches Show de Sábado.
            var filtrado = tela.Depois("type txtRepBusca sh");
            Assert.Contains("linha 0:\n  Show de Sábado", filtrado);
            Assert.DoesNotContain("Ensaio", filtrado);
            Assert.Contains("Você não possui nenhum repertório com esse nome.", tela.Depois("type txtRepBusca zz"));
            // The blank filter brings both back, so row 0 is Ensaio, and deleting asks first.
            Assert.Contains("alerta: Apagar! | Deseja apagar esse repertório?", tela.Depois("tap btnErase 0"));
            var apagado = tela.Depois("yes");
            Assert.Contains("linha 0:\n  Show de Sábado", apagado);
            Assert.DoesNotContain("Ensaio", apagado);
        }

        [Fact]
        public void AdicionarMusicaAoRepertorioUmaVezSo()
        {
            // Adding from search with no repertoire offers to create one; after Ensaio is created,
            // the same song is offered to it twice.
            var tela = new Telefone().Usar("tap btnQueryAll", "type txtTrecho o barco dorme", "tap btnBuscaTexto", "row 0", "tap btnAdicionar 0",
                "tap btnNovoRepertorio", "type txtRepNovo Ensaio", "tap btnNovoRepertorio", "row 0", "yes", "row 0", "yes", "back",
                "menu 3", "row 0", "tap btnVerRep 0");

            Assert.Contains("Você não possui nenhum repertório. Crie um", tela.Depois("tap btnAdicionar 0"));
            Assert.Contains("(Digite o nome do repertório vermelho)", tela.Depois("tap btnNovoRepertorio"));
            Assert.Contains("[toast] Repertório criado!", tela.Depois("tap btnNovoRepertorio", 2));
            // The second row 0 picks Ensaio in the repertoire list; the first one picked the
            // search result.
            Assert.Contains("alerta: Incluir | Deseja incluir a música 'Canção da Maré' no repertório 'Ensaio'?", tela.Depois("row 0", 2));
            Assert.Contains("[toast] Música adicionada ao repertório!", tela.Depois("yes"));
            // The second yes is refused because the song is already there.
            Assert.Contains("[toast] Essa música já está no repertório!", tela.Depois("yes", 2));
            var lista = tela.Depois("tap btnVerRep 0");
            // The list holds a single entry, numbered 1.
            Assert.Contains("==== Ensaio\nlinha 0:\n  1 (tamanho 16)\n  Estrela do Cais\n  Canção da Maré\n[btnQueryAll]", lista);
        }

        [Fact]
        public void MusicasBaixadasListarFiltrarAbrirApagarEAdicionar()
        {
            // Imports two songs and creates a repertoire, then works on the downloaded list:
            // filters it, opens the second row, adds that song to Ensaio and deletes it.
            var tela = new Telefone().Usar(Passos.ImportarMusica(Passos.Ponte), Passos.ImportarMusica(Passos.Mare), Passos.CriarRepertorio("Ensaio"),
                "menu 1", "tap btnQueryAll", "type txtTrecho estrela", "type txtTrecho ponte", "type txtTrecho x", "type txtTrecho ",
                "row 1", "tap btnVer 1", "tab 1", "back", "tap btnAdicionar 1", "row 0", "yes", "back",
                "tap btnApagar 1", "yes", "menu 3", "row 0", "tap btnVerRep 0");

            var lista = tela.Depois("menu 1");
            // Canção da Maré is listed first though it was imported second.
            Assert.Contains("linha 0:\n  Estrela do Cais\n  Canção da Maré\nlinha 1:\n  Lia Serrano\n  Ponte de Madeira", lista);
            // The filter matches the artist (estrela) as well as the title (ponte).
            Assert.Contains("linha 0:\n  Estrela do Cais\n  Canção da Maré\n<txtTrecho", tela.Depois("type txtTrecho estrela"));
            Assert.Contains("linha 0:\n  Lia Serrano\n  Ponte de Madeira\n<txtTrecho", tela.Depois("type txtTrecho ponte"));
            Assert.Contains("Você não possui nenhuma música com esse nome.", tela.Depois("type txtTrecho x"));
            var aberta = tela.Depois("tap btnVer 1");
            Assert.Contains("Atravessei a ponte de madeira", aberta);
            Assert.Contains("D A D G B E\nCapo: 3\nTom Original\nD          A", tela.Depois("tab 1"));
            // Downloaded songs open from local data, with no service call on either tab.
            Assert.DoesNotContain("[serviço]", aberta + tela.Depois("tab 1"));
            Assert.Contains("[toast] Música adicionada ao repertório!", tela.Depois("yes", 1));
            Assert.Contains("alerta: Apagar! | Deseja apagar essa música?", tela.Depois("tap btnApagar 1"));
            var apagada = tela.Depois("yes", 2);
            Assert.Contains("linha 0:\n  Estrela do Cais", apagada);
            Assert.DoesNotContain("Ponte de Madeira", apagada);
        }

        [Fact]
        public void MusicasDoRepertorioAbrirRemoverEReordenar()
        {
            var telefone = new Telefone();
            // Builds Ensaio from two searched songs and Café com Chuva twice, once from the
            // downloaded list and once from a search; then opens rows 0 and 2, removes row 1,
            // drags row 2 to the top, reopens, and moves a row while filtered.
            var tela = telefone.Usar(Passos.ImportarMusica(Passos.Cafe), Passos.CriarRepertorio("Ensaio"),
                Passos.Adicionar("o barco dorme"), Passos.Adicionar("ponte de madeira"),
                "menu 1", "row 0", "tap btnAdicionar 0", "row 0", "yes", "back", Passos.Adicionar("chove lá fora"),
                "menu 3", "row 0", "tap btnVerRep 0", "row 0", "tap btnVer 0", "back", "row 2", "tap btnVer 2", "back",
                "row 1", "tap btnApagar 1", "yes", "move 2 0", "back", "tap btnVerRep 0",
                "tap btnQueryAll", "type txtTrecho e", "move 1 0");

            var lista = tela.Depois("tap btnVerRep 0");
            Assert.Contains("1 (tamanho 16)\n  Estrela do Cais\n  Canção da Maré\nlinha 1:\n  2 (tamanho 16)\n  Lia Serrano\n  Ponte de Madeira\nlinha 2:\n  3 (tamanho 16)\n  Os Lampiões\n  Café com Chuva\nlinha 3:\n  4 (tamanho 16)\n  Os Lampiões\n  Café com Chuva", lista);
            var online = tela.Depois("tap btnVer 0");
            // A song added from search is loaded from the service when opened.
            Assert.Contains("[serviço] /musica?full=estrela-do-cais%2Fcancao-da-mare", online);
            Assert.Contains("O barco dorme junto ao cais", online);
            // Café com Chuva was downloaded, so it opens without a service call.
            var baixada = tela.Depois("tap btnVer 2");
            Assert.DoesNotContain("[serviço]", baixada);
            Assert.Contains("Chove lá fora na janela", baixada);

            Assert.Contains("[toast] Música Apagada!", tela.Depois("yes", 5));
            // After Ponte de Madeira is removed, the songs renumber 1 to 3.
            Assert.Contains("1 (tamanho 16)\n  Estrela do Cais\n  Canção da Maré\nlinha 1:\n  2 (tamanho 16)\n  Os Lampiões\n  Café com Chuva\nlinha 2:\n  3 (tamanho 16)\n  Os Lampiões", tela.Depois("yes", 5));
            var ordem = "1 (tamanho 16)\n  Os Lampiões\n  Café com Chuva\nlinha 1:\n  2 (tamanho 16)\n  Estrela do Cais\n  Canção da Maré\nlinha 2:\n  3 (tamanho 16)\n  Os Lampiões\n  Café com Chuva";
            // Dragging row 2 to row 0 puts Café com Chuva first and renumbers; reopening keeps
            // this order.
            Assert.Contains(ordem, tela.Depois("move 2 0"));
            Assert.Contains(ordem, tela.Depois("tap btnVerRep 0", 2));
            // Moving a row under the text filter puts Canção da Maré on top, still numbered 2, and
            // raises no error.
            Assert.Contains("linha 0:\n  2 (tamanho 16)\n  Estrela do Cais", tela.Depois("move 1 0"));
            Assert.DoesNotContain("[erro]", tela.Depois("move 1 0"));

            // A new run on the same phone still shows the order from before the filtered move, so
            // that move was not stored.
            Assert.Contains(ordem, telefone.Usar("menu 3", "row 0", "tap btnVerRep 0").Depois("tap btnVerRep 0"));
        }

        [Fact]
        public void TocarORepertorioComOuSemCifras()
        {
            // Plays Ensaio twice: yes gives one tab per song with chords, no gives lyrics only.
            var tela = new Telefone().Usar(Passos.ImportarMusica(Passos.Ponte), Passos.CriarRepertorio("Ensaio"),
                Passos.Adicionar("o barco dorme"), Passos.Adicionar("ponte de madeira"),
                "menu 3", "row 0", "tap btnVerTodas 0", "yes", "tab 1", "back", "tap btnVerTodas 0", "no", "tab 1");

            var cifras = tela.Depois("yes", 3);
            // Tab 0 is the current one.
            Assert.Contains("==== Ensaio\nabas: 0  * | 1 ", cifras);
            // Each tab opens with position and title, artist and author, then tuning, capo when
            // the song has one, key and chords.
            Assert.Contains("1) Canção da Maré\nEstrela do Cais\nJúlia Amaral\nE A D G B E\nTom Original\nC            G", cifras);
            Assert.Contains("2) Ponte de Madeira\nLia Serrano\nLia Serrano e Tomás Vidal\nD A D G B E\nCapo: 3\nTom Original\nD          A", tela.Depois("tab 1"));
            var letras = tela.Depois("no");
            Assert.Contains("==== Ensaio", letras);
            Assert.Contains("1) Canção da Maré\nEstrela do Cais\nJúlia Amaral\nO barco dorme junto ao cais", letras);
            // The lyrics view shows the same heading, followed by the lyric lines.
            Assert.Contains("2) Ponte de Madeira\nLia Serrano\nLia Serrano e Tomás Vidal\nAtravessei a ponte", tela.Depois("tab 1", 2));
        }
    }
}
