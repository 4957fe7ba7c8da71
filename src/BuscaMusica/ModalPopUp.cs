/*
 * Runs one piece of work behind a waiting popup, and an integer code picks the work. The work can
 * open a song's lyrics or a setlist as pages, save or delete songs and setlists in the local
 * database, share text, files or JSON codes, or import songs and setlists from such codes. Each
 * public constructor stores only the objects its codes read and chains to the private one that
 * builds the spinner card. OnAppearing then runs Executar, which switches on the code. Errors are
 * logged and turned into a toast or a false answer. Code 14 parses back the same TBMusicasShare
 * JSON that code 13 shares.
 */
using Newtonsoft.Json;
using Repertorio.ClassesAPI.MusicasAPI;
using Repertorio.ClassesAPI.MusicasAPI.LetrasBR;
using Repertorio.ClassesBanco;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Repertorio.BuscaMusica
{
    /// <summary>
    /// Shows its text with a spinner and does the work its code names once it appears. Codes 2,
    /// 3, 6 and 7 answer on "Hi" with whether the work was done, after a first yield, and their
    /// callers close the popups; the others close them themselves.
    /// </summary>
    public class ModalPopUp : PopupPage
    {
        /// <summary>
        /// Its value, 19, selects the case that imports a setlist from a shared code; passing the
        /// int 19 works the same.
        /// </summary>
        public enum modalTipo { ValueEditor = 19 }

        /// <summary>
        /// Chooses the case in Executar. A code with no case, such as 4, does nothing; it is not an
        /// answering code, so it just closes the popups with no toast.
        /// </summary>
        readonly int codigo;
        /// <summary>
        /// Each code needs the data of its own constructor and the rest stay null or false; a code
        /// whose data is missing makes Executar throw, which OnAppearing turns into a toast or a
        /// false answer.
        /// </summary>
        Doc doc;
        TBRepertorio repertorio;
        TBMusicas musica;
        ObservableCollection<TBMusicasRepOrdem> listaMusicasRepertorio;
        TBMusicasRepOrdem musicaRepertorio;
        bool incluirCifra;
        StringBuilder texto;
        string valor;
        TBMusicasShare musicaShare;

        /// <summary>
        /// Every public overload chains here first, so the code and the card are set before its own
        /// fields are stored.
        /// </summary>
        ModalPopUp(string mensagem, int codigo)
        {
            this.codigo = codigo;
            Content = new Frame
            {
                CornerRadius = 20,
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.Center,
                Margin = 40,
                Content = new StackLayout
                {
                    Children =
                    {
                        new ActivityIndicator { IsRunning = true, Color = Color.Purple },
                        new Label { Text = mensagem, TextColor = Color.Black, HorizontalTextAlignment = TextAlignment.Center }
                    }
                }
            };
        }

        /// <summary>
        /// For code 1: doc.full_txt is the key the lyrics are fetched by.
        /// </summary>
        public ModalPopUp(string mensagem, int codigo, Doc doc) : this(mensagem, codigo) { this.doc = doc; }

        /// <summary>
        /// For codes 2, 6 and 15 to 18: the setlist to insert, to delete with its songs, or to
        /// share.
        /// </summary>
        public ModalPopUp(string mensagem, TBRepertorio repertorio, int codigo) : this(mensagem, codigo) { this.repertorio = repertorio; }

        /// <summary>
        /// For code 3, the song to delete.
        /// </summary>
        public ModalPopUp(string mensagem, TBMusicas musica, int codigo) : this(mensagem, codigo) { this.musica = musica; }

        /// <summary>
        /// For code 5: the song is added to this setlist, and is saved first if it has no row.
        /// </summary>
        public ModalPopUp(string mensagem, TBRepertorio repertorio, TBMusicas musica, int codigo) : this(mensagem, codigo)
        {
            this.repertorio = repertorio;
            this.musica = musica;
        }

        /// <summary>
        /// For code 7: lista is the setlist's entries as shown, and musicaRepertorio is the entry
        /// to remove from it.
        /// </summary>
        public ModalPopUp(string mensagem, ObservableCollection<TBMusicasRepOrdem> lista, TBMusicasRepOrdem musicaRepertorio, int codigo) : this(mensagem, codigo)
        {
            listaMusicasRepertorio = lista;
            this.musicaRepertorio = musicaRepertorio;
        }

        /// <summary>
        /// For code 8, the setlist entry whose stored song is opened.
        /// </summary>
        public ModalPopUp(string mensagem, TBMusicasRepOrdem musicaRepertorio, int codigo) : this(mensagem, codigo) { this.musicaRepertorio = musicaRepertorio; }

        /// <summary>
        /// For code 9: incluirCifra picks chord-sheet pages over lyric pages for every song.
        /// </summary>
        public ModalPopUp(string mensagem, TBRepertorio repertorio, bool incluirCifra, int codigo) : this(mensagem, codigo)
        {
            this.repertorio = repertorio;
            this.incluirCifra = incluirCifra;
        }

        /// <summary>
        /// For code 10, the text shared as it is.
        /// </summary>
        public ModalPopUp(string mensagem, StringBuilder texto, int codigo) : this(mensagem, codigo) { this.texto = texto; }

        /// <summary>
        /// For codes 11 and 12: valor is the full file path for 11, and only the file name, without
        /// extension, for 12.
        /// </summary>
        public ModalPopUp(string mensagem, StringBuilder texto, string valor, int codigo) : this(mensagem, codigo)
        {
            this.texto = texto;
            this.valor = valor;
        }

        /// <summary>
        /// For code 13, the song whose JSON is shared.
        /// </summary>
        public ModalPopUp(string mensagem, TBMusicasShare musicaShare, int codigo) : this(mensagem, codigo) { this.musicaShare = musicaShare; }

        /// <summary>
        /// For codes 14 and 19, valor is the pasted JSON code.
        /// </summary>
        public ModalPopUp(string mensagem, string valor, int codigo) : this(mensagem, codigo) { this.valor = valor; }

        /// <summary>
        /// The codes that only change the database: insert a setlist, delete a song, delete a
        /// setlist, remove a setlist entry.
        /// </summary>
        bool Responde => codigo == 2 || codigo == 3 || codigo == 6 || codigo == 7;

        /// <summary>
        /// An exception from Executar becomes a false answer for answering codes and a toast for
        /// the rest; either way the popups close by the same rule as on success.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Callers subscribe to "Hi" only after PushAsync returns, so the answer waits a turn.
            await Task.Yield();
            try
            {
                await Executar();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                if (Responde)
                {
                    MessagingCenter.Send(this, "Hi", false);
                }
                else
                {
                    Toast("Não foi possível concluir, tente novamente!");
                }
            }

            // Closes every open popup, not only this one; answering codes leave theirs open until
            // the caller acts on the answer.
            if (!Responde)
            {
                await PopupNavigation.Instance.PopAllAsync();
            }
        }

        async Task Executar()
        {
            // One database access object per run, handed to the helpers through their parameter.
            var banco = new AcessoBanco();
            switch (codigo)
            {
                case 1:
                    // The lyrics are fetched first, then the page is pushed on the menu's Detail
                    // stack while the popup still covers it; the popups close after Executar
                    // returns.
                    await Navegacao.PushAsync(new TabMusica(await PegarLetra(doc.full_txt)));
                    break;
                case 2:
                    banco.InsertRepertorio(repertorio);
                    break;
                case 3:
                    banco.DeleteMusica(musica);
                    break;
                case 5:
                    AdicionarAoRepertorio(banco);
                    break;
                case 6:
                    // The setlist's entries are deleted first, then the setlist row.
                    banco.DeletALLMusicasRepertorio(repertorio);
                    banco.DeleteRepertorio(repertorio);
                    break;
                case 7:
                    banco.DeletMusicarepertorio(musicaRepertorio);
                    // The remaining entries, with the removed one filtered out by IdMusicaRep, go
                    // to UpdateOrdemMusicasRepertorio; removing the second of entries 1, 2, 3
                    // passes entries 1 and 3.
                    banco.UpdateOrdemMusicasRepertorio(listaMusicasRepertorio.Where(m => m.IdMusicaRep != musicaRepertorio.IdMusicaRep));
                    break;
                case 8:
                    var salva = banco.GetMusicabyID(musicaRepertorio.IdMusica);
                    // An online song keeps only its MusicaFull key, so its lyrics are fetched
                    // again; a downloaded song opens from its stored row.
                    await Navegacao.PushAsync(salva.Online ? new TabMusica(await PegarLetra(salva.MusicaFull)) : new TabMusica(salva));
                    break;
                case 9:
                    await TocarRepertorio(banco);
                    break;
                case 10:
                    await Share.RequestAsync(new ShareTextRequest { Text = texto.ToString(), Title = "Compartilhar" });
                    break;
                case 11:
                    await CompartilharArquivo(texto.ToString(), valor);
                    break;
                case 12:
                    // A '/' in the name would be read as a folder, so it becomes '-': a name "A/B"
                    // is saved as A-B.pdf in the cache folder, and the .pdf ending makes
                    // CompartilharArquivo write a PDF.
                    await CompartilharArquivo(texto.ToString(), Path.Combine(FileSystem.CacheDirectory, valor.Replace('/', '-') + ".pdf"));
                    break;
                case 13:
                    await Share.RequestAsync(new ShareTextRequest { Text = JsonConvert.SerializeObject(musicaShare), Title = "Código da música" });
                    break;
                case 14:
                    await ImportarMusica(banco);
                    break;
                case 15:
                case 16:
                case 17:
                    await CompartilharRepertorio(banco);
                    break;
                case 18:
                    // The same object that codes 15 to 17 format as a list is shared here as raw
                    // JSON.
                    await Share.RequestAsync(new ShareTextRequest { Text = JsonConvert.SerializeObject(banco.GetRepertorioShare(repertorio)), Title = "Código do repertório" });
                    break;
                case (int)modalTipo.ValueEditor:
                    ImportarRepertorio(banco);
                    break;
            }

            // Reached only when no case threw, so true means the work finished; a failure has
            // already sent false from OnAppearing.
            if (Responde)
            {
                MessagingCenter.Send(this, "Hi", true);
            }
        }

        /// <summary>
        /// The menu's current Detail stack; the cast holds only while MainPage is the MasterDPage
        /// set up by App, and throws otherwise.
        /// </summary>
        static INavigation Navegacao => ((MasterDPage)Application.Current.MainPage).Detail.Navigation;

        static void Toast(string mensagem)
        {
            DependencyService.Get<IToast>().Show(mensagem);
        }

        static Task<LetrasdeMusica> PegarLetra(string musicaFull)
        {
            // Fully qualified because a namespace named LetrasBR is also imported; the lyrics are
            // looked up by the song's MusicaFull key.
            return new ClassesAPI.MusicasAPI.LyricsFreak.LetrasBR().getMusicbyFull(musicaFull);
        }

        /// <summary>
        /// A song found online has no row yet: its online row is reused, or one is inserted.
        /// </summary>
        void AdicionarAoRepertorio(AcessoBanco banco)
        {
            // ID 0 marks a song that is not yet stored; swapping musica for the existing row makes
            // the duplicate check and the link below use a stored song.
            if (musica.ID == 0)
            {
                var existente = banco.GetMusicaOnlinebyArtistaMusica(musica.Artista, musica.Musica);
                if (existente != null)
                {
                    musica = existente;
                }
                else
                {
                    banco.InsertMusica(musica);
                }
            }

            // A song already in the setlist only gets a toast; no second entry is made.
            if (banco.VerificaMusicanoRepertorio(musica, repertorio))
            {
                Toast("Essa música já está no repertório!");
                return;
            }
            banco.InsertMusicaRepertorio(musica, repertorio);
            Toast("Música adicionada ao repertório!");
        }

        async Task TocarRepertorio(AcessoBanco banco)
        {
            // One page per setlist entry, swiped in the order listaMusicasRepertorio returns,
            // under the setlist's name.
            var paginas = new CarouselPage { Title = repertorio.Nome };
            // Online songs are fetched one after another before the carousel is shown, so five
            // online songs make five requests in turn; one failure aborts the run and nothing is
            // pushed.
            foreach (var item in banco.listaMusicasRepertorio(repertorio))
            {
                var salva = banco.GetMusicabyID(item.IdMusica);
                if (salva.Online)
                {
                    var letra = await PegarLetra(salva.MusicaFull);
                    // The entry's Ordem goes to the page along with the lyrics.
                    paginas.Children.Add(incluirCifra ? (ContentPage)new MusicaCifra(letra, item.Ordem) : new MusicaLetra(letra, item.Ordem));
                }
                else
                {
                    paginas.Children.Add(incluirCifra ? (ContentPage)new MusicaCifra(salva, item.Ordem) : new MusicaLetra(salva, item.Ordem));
                }
            }
            await Navegacao.PushAsync(paginas);
        }

        static async Task CompartilharArquivo(string conteudo, string caminho)
        {
            // Makes sure the target folder exists; with code 11, valor may point to any folder.
            Directory.CreateDirectory(Path.GetDirectoryName(caminho));
            // The extension alone picks the format: .pdf gets a rendered PDF, and anything else
            // gets plain text.
            if (caminho.EndsWith(".pdf"))
            {
                using (var documento = new PdfDocument())
                {
                    var pagina = documento.Pages.Add();
                    var tamanho = pagina.GetClientSize();
                    // Helvetica 12 over the page's client area; Paginate carries text that
                    // overflows onto new pages, so a long setlist gives a file of several pages.
                    new PdfTextElement(conteudo, new PdfStandardFont(PdfFontFamily.Helvetica, 12))
                        .Draw(pagina, new System.Drawing.RectangleF(0, 0, tamanho.Width, tamanho.Height), new PdfLayoutFormat { Layout = PdfLayoutType.Paginate });
                    // The file stream is flushed and closed before the share request opens it.
                    using (var arquivo = File.Create(caminho))
                    {
                        documento.Save(arquivo);
                    }
                    // Close(true) releases the document, and the using block then disposes it as
                    // well.
                    documento.Close(true);
                }
            }
            else
            {
                File.WriteAllText(caminho, conteudo);
            }
            // The share sheet is titled with the file name, such as Setlist.pdf.
            await Share.RequestAsync(new ShareFileRequest { Title = Path.GetFileName(caminho), File = new ShareFile(caminho) });
        }

        async Task CompartilharRepertorio(AcessoBanco banco)
        {
            var share = banco.GetRepertorioShare(repertorio);
            var s = new StringBuilder();
            // The text has the name, then the creation date, then a blank line, then one line per
            // song such as "3) Title - Artist".
            s.Append(share.Nome + Environment.NewLine);
            s.Append(share.DataCriacao + Environment.NewLine + Environment.NewLine);
            foreach (var m in share.MusicasList)
            {
                s.Append($"{m.Ordem}) {m.Musica} - {m.Artista}" + Environment.NewLine);
            }

            // Code 17 shares the list as text; 15 writes it to a .txt and 16 to a .pdf in the
            // cache folder, with any '/' in the name made '-'.
            if (codigo == 17)
            {
                await Share.RequestAsync(new ShareTextRequest { Text = s.ToString(), Title = share.Nome });
            }
            else
            {
                await CompartilharArquivo(s.ToString(), Path.Combine(FileSystem.CacheDirectory, share.Nome.Replace('/', '-') + (codigo == 15 ? ".txt" : ".pdf")));
            }
        }

        /// <summary>
        /// Malformed JSON gives null instead of throwing, so callers check the result; errors other
        /// than JsonException still propagate.
        /// </summary>
        static T LerCodigo<T>(string codigo) where T : class
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(codigo);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        /// <summary>
        /// A song code becomes a downloaded song, with its lyrics and its chord sheet.
        /// </summary>
        async Task ImportarMusica(AcessoBanco banco)
        {
            var share = LerCodigo<TBMusicasShare>(valor);
            // Null from bad JSON and a code without MusicaFull are both rejected, since the lyrics
            // lookup needs that key.
            if (string.IsNullOrEmpty(share?.MusicaFull))
            {
                Toast("Código de música inválido!");
                return;
            }
            // A stored match from GetMusicaOffbyArtistaMusica stops the import with a toast, and
            // nothing is fetched.
            if (banco.GetMusicaOffbyArtistaMusica(share.Artista, share.Musica) != null)
            {
                Toast("Você já baixou essa música!");
                return;
            }

            // Only the first result is used; an empty list makes First throw, and OnAppearing
            // reports that as a toast.
            var m = (await PegarLetra(share.MusicaFull)).musicas.First();
            var nome = m.url_cifra;
            if (string.IsNullOrEmpty(nome))
            {
                // The chord-sheet name is url_cifra if set; otherwise, when url parses as an int,
                // it is the title's words joined by hyphens ("Minha  Canção" gives
                // "Minha-Canção"); otherwise it is url itself.
                nome = int.TryParse(m.url, out _) ? string.Join("-", m.nome.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)) : m.url;
            }
            var cifra = await CifraClubClasses.GetCifra(m.dns, nome);
            // Saved with Online false, with lyrics and sheet; if the service reports an error the
            // sheet text is empty while its other fields are kept, and CifraTom starts at "0".
            banco.InsertMusica(new TBMusicas
            {
                Artista = share.Artista,
                Autor = share.Autor,
                Musica = share.Musica,
                MusicaFull = share.MusicaFull,
                Letra = m.letra,
                Cifra = cifra.Error ? string.Empty : cifra.Cifra,
                Capo = cifra.Capo,
                Afinacao = cifra.Afinacao,
                Dicionario = cifra.Dicionario,
                Youtube = m.videoYT,
                Online = false,
                MusicaUrl = cifra.Url,
                CifraId = cifra.CifraID,
                CifraTom = "0",
                Idioma = m.idioma,
                TraducaoLC = m.TraducaoLC
            });
            Toast("Música importada!");
        }

        /// <summary>
        /// A setlist code becomes a setlist; its songs reuse a stored row or get an online one.
        /// </summary>
        void ImportarRepertorio(AcessoBanco banco)
        {
            var share = LerCodigo<TBRepertorioShare>(valor);
            // Bad JSON, a missing name or a missing song list rejects the code; an empty list is
            // accepted and gives an empty setlist.
            if (string.IsNullOrEmpty(share?.Nome) || share.MusicasList == null)
            {
                Toast("Código de repertório inválido!");
                return;
            }

            // The setlist is inserted, then read back by name and creation date to get the stored
            // row that the songs are linked to.
            banco.InsertRepertorio(new TBRepertorio { Nome = share.Nome, DataCriacao = share.DataCriacao });
            var novo = banco.GetRepertoriobyNameAndDate(new TBRepertorio { Nome = share.Nome, DataCriacao = share.DataCriacao });
            // Songs are linked in Ordem order, whatever their order in the code.
            foreach (var m in share.MusicasList.OrderBy(m => m.Ordem))
            {
                // Any stored row with the same artist and title is reused, whether downloaded or
                // online.
                var salva = banco.GetMusicaAllbyArtistaMusica(m.Artista, m.Musica);
                if (salva == null)
                {
                    // An unknown song gets a row holding only its key data with Online true, so
                    // its lyrics are fetched when it is opened, as in codes 8 and 9.
                    salva = new TBMusicas { Artista = m.Artista, Autor = m.Autor, Musica = m.Musica, MusicaFull = m.MusicaFull, Online = true };
                    banco.InsertMusica(salva);
                }
                banco.InsertMusicaRepertorio(salva, novo);
            }
            Toast("Repertório importado!");
        }
    }
}
