/*
 * Shows a chord sheet for one song and lets the user change its key, auto-scroll it, open its
 * chord dictionary, and share or export it. Two constructors take a lyrics-search result and
 * download the sheet with CifraClubClasses.GetCifra. The other two take a stored TBMusicas and
 * show its saved fields without any request, and the constructors that take ordem prefix the title
 * with "N) ". The loaders fill the labels, set cifraColection and set achouCifra, which the share,
 * export and tap handlers check before doing anything. The key buttons send cifraColection.Url and
 * CifraID with the tomAtual offset to MudaTomCurl, while the slider handlers share cancelToken to
 * stop and start AutoRolagem.
 */
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Repertorio.ClassesAPI.MusicasAPI;
using static Repertorio.ClassesAPI.MusicasAPI.CifraClubClasses;
using Repertorio.ClassesAPI.MusicasAPI.LetrasBR;
using Repertorio.ClassesBanco;
using Rg.Plugins.Popup.Services;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PermissionStatus = Plugin.Permissions.Abstractions.PermissionStatus;

namespace Repertorio.BuscaMusica
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MusicaCifra : ContentPage
    {
        /// <summary>
        /// Search result that the network loaders read; they use only the first entry in musicas,
        /// plus MusicaFull.
        /// </summary>
        LetrasdeMusica letraMusica;
        /// <summary>
        /// Sheet currently shown. Its Url, CifraID and Tom are what the key buttons send and
        /// update; the stored-record loaders build it from saved fields instead of a download.
        /// </summary>
        public CifraFinalMostrar cifraColection;
        /// <summary>
        /// Record read by ArrumarCifra and LC_Clicked. The network loaders create a new one and
        /// copy fields into it, many with a trailing line break; the record constructors keep the
        /// one passed in.
        /// </summary>
        TBMusicas musica;

        /// <summary>
        /// True only when a sheet was loaded and, for downloads, an artist name was present;
        /// sharing, export and the options panel do nothing but show a toast while it is false.
        /// </summary>
        public bool achouCifra;
        /// <summary>
        /// Shared between the slider handlers and AutoRolagem: a value change cancels it, and a
        /// completed drag may replace it before a new run.
        /// </summary>
        CancellationTokenSource cancelToken = new CancellationTokenSource();
        Task RolagemTask;
        /// <summary>
        /// Semitone offset the key buttons request, starting at zero for each page and moved by one
        /// per click.
        /// </summary>
        int tomAtual;
        /// <summary>
        /// GetCifra is async void, so the constructor returns while the download runs and the page
        /// opens with the spinner showing.
        /// </summary>
        public MusicaCifra(LetrasdeMusica letraMusica2) //Quando vem da BuscaMusicaLetra
        {
            InitializeComponent();
            // The ad unit id depends on the platform; on any other platform it is not assigned
            // here.
            if (Device.RuntimePlatform == "Android")
            {
                adMobView.AdUnitId = AdMobView.cifraAndroid;
            }
            else if (Device.RuntimePlatform == "iOS")
            {
                adMobView.AdUnitId = AdMobView.admobIOS;
            }
            letraMusica = letraMusica2;

            GetCifra();
        }
        /// <summary>
        /// Same network path as the first constructor, but the title is shown as "ordem) title", so
        /// ordem 3 gives "3) ...".
        /// </summary>
        public MusicaCifra(LetrasdeMusica letraMusica2, int ordem) //Quando vem da lista de musicas
        {
            InitializeComponent();
            if (Device.RuntimePlatform == "Android")
            {
                adMobView.AdUnitId = AdMobView.buscarMusicaAndroid;
            }
            else if (Device.RuntimePlatform == "iOS")
            {
                adMobView.AdUnitId = AdMobView.admobIOS;
            }


            letraMusica = letraMusica2;

            GetCifra(ordem);
        }
        /// <summary>
        /// Shows a saved record without any request; GetCifra2 reads only its stored fields.
        /// </summary>
        public MusicaCifra(TBMusicas musica2)//Tela Histórico
        {
            InitializeComponent();
            if (Device.RuntimePlatform == "Android")
            {
                adMobView.AdUnitId = AdMobView.buscarMusicaAndroid;
            }
            else if (Device.RuntimePlatform == "iOS")
            {
                adMobView.AdUnitId = AdMobView.admobIOS;
            }
            musica = musica2;

            GetCifra2(musica);
        }
        /// <summary>
        /// Saved record shown with its position in the list, as in the second constructor.
        /// </summary>
        public MusicaCifra(TBMusicas musica2, int ordem)//Tela GerarShow
        {
            InitializeComponent();
            if (Device.RuntimePlatform == "Android")
            {
                adMobView.AdUnitId = AdMobView.buscarMusicaAndroid;
            }
            else if (Device.RuntimePlatform == "iOS")
            {
                adMobView.AdUnitId = AdMobView.admobIOS;
            }
            musica = musica2;

            GetCifra2(musica, ordem);
        }
        /// <summary>
        /// An empty Cifra shows the not-found text with title, artist and author, and returns with
        /// achouCifra false and cifraColection not built. Otherwise cifraColection is built from
        /// the saved CifraId, CifraTom and MusicaUrl, which is what lets the key buttons ask for
        /// another key of the same sheet.
        /// </summary>
        void GetCifra2(TBMusicas musica)//Tela Histórico
        {
            espera.IsVisible = true;
            espera.IsRunning = true;
            if (string.IsNullOrEmpty(musica.Cifra))
            {
                lblMusica.Text = musica.Musica + Environment.NewLine;
                lblArtista.Text = musica.Artista + Environment.NewLine;
                lblCompositor.Text = musica.Autor + Environment.NewLine;
                lblCifra.Text = "Cifra não encontrada!";
                achouCifra = false;
                espera.IsVisible = false;
                espera.IsRunning = false;
                return;
            }
            achouCifra = true;
            cifraColection = new CifraFinalMostrar();
            lblCifra.Text = cifraColection.Cifra = musica.Cifra;

            cifraColection.CifraID = musica.CifraId;
            // CifraTom is held as text and turned into the number kept in Tom, so "2" becomes 2.
            cifraColection.Tom = Convert.ToInt32(musica.CifraTom);
            cifraColection.Url = musica.MusicaUrl;

            lblArtista.Text = musica.Artista + Environment.NewLine;
            lblMusica.Text = musica.Musica + Environment.NewLine;
            lblCompositor.Text = musica.Autor + Environment.NewLine;
            lblAfinacao.Text = musica.Afinacao + Environment.NewLine;

            // Compared as text: "0" gives "Tom Original", "2" gives "2/2 semitons".
            if (musica.CifraTom == "0")
            {
                lblTom.Text = "Tom Original";
            }
            else
            {
                lblTom.Text = $"{musica.CifraTom}/2 semitons";
            }
            // The capo line is always written, so an empty Capo still shows "Capo: ".
            lblCapo.Text = "Capo: " + musica.Capo + Environment.NewLine;
            // The dictionary button carries its data in CommandParameter, which
            // BtnDicionario_Clicked reads back.
            if (!string.IsNullOrEmpty(musica.Dicionario))
            {
                btnDicionario.CommandParameter = musica.Dicionario;
                btnDicionario.IsVisible = true;
            }
            else
            {
                btnDicionario.IsVisible = false;
            }


            espera.IsVisible = false;
            espera.IsRunning = false;
        }

        /// <summary>
        /// Downloads the sheet for the first search result. The artist part of the request is the
        /// dns field; the song part is url_cifra when present, otherwise derived below. Labels and
        /// a fresh musica record are filled from the search result and the response.
        /// </summary>
        async void GetCifra() //Quando vem da BuscaMusicaLetra
        {
            espera.IsVisible = true;
            espera.IsRunning = true;
            musica = new TBMusicas();
            var artista = letraMusica.musicas.FirstOrDefault().dns;
            var name = letraMusica.musicas.FirstOrDefault().url_cifra;
            if(string.IsNullOrEmpty(name))
            {
                // When url is a whole number the name is built from the title with spaces turned
                // into hyphens; RemoveEmptyEntries folds repeated spaces, so "Minha  Canção Azul"
                // gives "Minha-Canção-Azul". Any other url is used as the name as it stands.
                if(int.TryParse(letraMusica.musicas.FirstOrDefault().url, out _))
                {
                    char[] delim = { ' ' };
                    name = string.Join("-", letraMusica.musicas.FirstOrDefault().nome.Split(delim, StringSplitOptions.RemoveEmptyEntries));
                }
                else
                {
                    name = letraMusica.musicas.FirstOrDefault().url;
                }
                
            }
            // A failed lookup comes back with Error set, and the else branch then shows the
            // not-found text.
            cifraColection = await ClassesAPI.MusicasAPI.CifraClubClasses.GetCifra(artista, name);

            if (!cifraColection.Error)
            {

                // The sheet is shown as soon as it arrives, even if the artist check below then
                // sets achouCifra back to false.
                lblCifra.Text = musica.Cifra = cifraColection.Cifra;
                achouCifra = true;
                // Without an artist name the sheet stays on screen but achouCifra is false, so
                // sharing, export and the options panel stay off.
                if (!string.IsNullOrEmpty(letraMusica.musicas.FirstOrDefault().artista))
                {
                    // Title, artist and author are stored with a trailing line break; LC_Clicked
                    // and the file-name code strip it again.
                    lblMusica.Text = musica.Musica = letraMusica.musicas.FirstOrDefault().nome + Environment.NewLine;
                    lblArtista.Text = musica.Artista = letraMusica.musicas.FirstOrDefault().artista + Environment.NewLine;
                    musica.MusicaFull = letraMusica.MusicaFull;
                    if (!string.IsNullOrEmpty(letraMusica.musicas.FirstOrDefault().autor))
                    {
                        lblCompositor.Text = musica.Autor = letraMusica.musicas.FirstOrDefault().autor + Environment.NewLine;
                    }
                    else
                    {
                        // Autor is set to an empty string here, which gives LC_Clicked's Replace a
                        // string to work on when the search result has no author.
                        musica.Autor = string.Empty;
                    }
                    // Tom 0 means the original key. Any other value is written with a line break
                    // before "/2 semitons", so Tom 3 shows "3" over "/2 semitons". The same text
                    // goes into musica.CifraTom.
                    if (cifraColection.Tom == 0)
                    {
                        lblTom.Text = musica.CifraTom = "Tom Original" + Environment.NewLine;
                    }
                    else
                    {
                        lblTom.Text = musica.CifraTom = $"{cifraColection.Tom}{Environment.NewLine}/2 semitons";
                    }
                    // Tuning and capo labels are written only when the response has them;
                    // otherwise they keep their current text.
                    if (!string.IsNullOrEmpty(cifraColection.Afinacao))
                    {
                        lblAfinacao.Text = musica.Afinacao = cifraColection.Afinacao + Environment.NewLine;
                    }

                    if (!string.IsNullOrEmpty(cifraColection.Capo))
                    {
                        lblCapo.Text = musica.Capo = "Capo: " + cifraColection.Capo + Environment.NewLine;
                    }
                    if (!string.IsNullOrEmpty(cifraColection.Dicionario))
                    {
                        btnDicionario.CommandParameter = musica.Dicionario = cifraColection.Dicionario;
                        btnDicionario.IsVisible = true;
                    }
                    else
                    {
                        btnDicionario.IsVisible = false;
                    }
                }
                else
                {
                    achouCifra = false;
                    btnDicionario.IsVisible = false;
                }

            }
            else
            {
                // The not-found path takes title, artist and author from the search result and
                // leaves the new musica record without them.
                lblCifra.Text = "Cifra não encontrada!";
                lblMusica.Text = letraMusica.musicas.FirstOrDefault().nome + Environment.NewLine;
                lblArtista.Text = letraMusica.musicas.FirstOrDefault().artista + Environment.NewLine;
                lblCompositor.Text = letraMusica.musicas.FirstOrDefault().autor + Environment.NewLine;
                achouCifra = false;
            }

            espera.IsVisible = false;
            espera.IsRunning = false;
        }
        /// <summary>
        /// Same download and fill steps as GetCifra(); only the title label differs, getting the
        /// "ordem) " prefix while musica.Musica keeps the plain title.
        /// </summary>
        async void GetCifra(int ordem) //Quando vem da lista de musicas
        {
            espera.IsVisible = true;
            espera.IsRunning = true;
            musica = new TBMusicas();
            var artista = letraMusica.musicas.FirstOrDefault().dns;
            var name = letraMusica.musicas.FirstOrDefault().url_cifra;
            if (string.IsNullOrEmpty(name))
            {
                if (int.TryParse(letraMusica.musicas.FirstOrDefault().url, out _))
                {
                    char[] delim = { ' ' };
                    name = string.Join("-", letraMusica.musicas.FirstOrDefault().nome.Split(delim, StringSplitOptions.RemoveEmptyEntries));
                }
                else
                {
                    name = letraMusica.musicas.FirstOrDefault().url;
                }

            }
            cifraColection = await ClassesAPI.MusicasAPI.CifraClubClasses.GetCifra(artista, name);

            if (!cifraColection.Error)
            {

                lblCifra.Text = musica.Cifra = cifraColection.Cifra;
                achouCifra = true;
                if (!string.IsNullOrEmpty(letraMusica.musicas.FirstOrDefault().artista))
                {
                    

                    musica.Musica = letraMusica.musicas.FirstOrDefault().nome + Environment.NewLine;
                    // For ordem 4 and the title "Asa Branca" plus a line break, the label shows
                    // "4) Asa Branca".
                    lblMusica.Text = $"{ordem}) {musica.Musica}";
                    lblArtista.Text = musica.Artista = letraMusica.musicas.FirstOrDefault().artista + Environment.NewLine;
                    musica.MusicaFull = letraMusica.MusicaFull;
                    if (!string.IsNullOrEmpty(letraMusica.musicas.FirstOrDefault().autor))
                    {
                        lblCompositor.Text = musica.Autor = letraMusica.musicas.FirstOrDefault().autor + Environment.NewLine;
                    }
                    else
                    {
                        musica.Autor = string.Empty;
                    }
                    if (cifraColection.Tom == 0)
                    {
                        lblTom.Text = musica.CifraTom = "Tom Original" + Environment.NewLine;
                    }
                    else
                    {
                        lblTom.Text = musica.CifraTom = $"{cifraColection.Tom}{Environment.NewLine}/2 semitons";
                    }
                    if (!string.IsNullOrEmpty(cifraColection.Afinacao))
                    {
                        lblAfinacao.Text = musica.Afinacao = cifraColection.Afinacao + Environment.NewLine;
                    }

                    if (!string.IsNullOrEmpty(cifraColection.Capo))
                    {
                        lblCapo.Text = musica.Capo = "Capo: " + cifraColection.Capo + Environment.NewLine;
                    }
                    if (!string.IsNullOrEmpty(cifraColection.Dicionario))
                    {
                        btnDicionario.CommandParameter = musica.Dicionario = cifraColection.Dicionario;
                        btnDicionario.IsVisible = true;
                    }
                    else
                    {
                        btnDicionario.IsVisible = false;
                    }
                }
                else
                {
                    achouCifra = false;
                    btnDicionario.IsVisible = false;
                }

            }
            else
            {
                lblCifra.Text = "Cifra não encontrada!";
                // The position prefix is added on the not-found path too.
                lblMusica.Text = $"{ordem}) {letraMusica.musicas.FirstOrDefault().nome}" + Environment.NewLine;
                lblArtista.Text = letraMusica.musicas.FirstOrDefault().artista + Environment.NewLine;
                lblCompositor.Text = letraMusica.musicas.FirstOrDefault().autor + Environment.NewLine;
                achouCifra = false;
            }

            espera.IsVisible = false;
            espera.IsRunning = false;
        }
        /// <summary>
        /// Same as GetCifra2(TBMusicas) but with the "ordem) " prefix on the title in both the
        /// found and the not-found path.
        /// </summary>
        void GetCifra2(TBMusicas musica, int ordem)//Tela GerarShow
        {
            espera.IsVisible = true;
            espera.IsRunning = true;
            if (string.IsNullOrEmpty(musica.Cifra))
            {
                lblMusica.Text = $"{ordem}) {musica.Musica}" + Environment.NewLine;
                lblArtista.Text = musica.Artista + Environment.NewLine;
                lblCompositor.Text = musica.Autor + Environment.NewLine;
                lblCifra.Text = "Cifra não encontrada!";
                achouCifra = false;
                espera.IsVisible = false;
                espera.IsRunning = false;
                return;
            }
            achouCifra = true;
            cifraColection = new CifraFinalMostrar();
            lblCifra.Text = cifraColection.Cifra = musica.Cifra;

            cifraColection.CifraID = musica.CifraId;
            cifraColection.Tom = Convert.ToInt32(musica.CifraTom);
            cifraColection.Url = musica.MusicaUrl;

            lblArtista.Text = musica.Artista + Environment.NewLine;
            lblMusica.Text = $"{ordem}) {musica.Musica}" + Environment.NewLine;
            lblCompositor.Text = musica.Autor + Environment.NewLine;
            lblAfinacao.Text = musica.Afinacao + Environment.NewLine;

            if (musica.CifraTom == "0")
            {
                lblTom.Text = "Tom Original";
            }
            else
            {
                lblTom.Text = $"{musica.CifraTom}/2 semitons";
            }
            lblCapo.Text = "Capo: " + musica.Capo + Environment.NewLine;
            if (!string.IsNullOrEmpty(musica.Dicionario))
            {
                btnDicionario.CommandParameter = musica.Dicionario;
                btnDicionario.IsVisible = true;
            }
            else
            {
                btnDicionario.IsVisible = false;
            }


            espera.IsVisible = false;
            espera.IsRunning = false;
        }


        /// <summary>
        /// Looks up the sheet using the record's own Artista and Musica as the request names, and
        /// writes the response back into that record. It still reads letraMusica for MusicaFull,
        /// the author check and the not-found labels.
        /// </summary>
        async void GetCifra3(TBMusicas musica)// Nao utilizado
        {
            espera.IsVisible = true;
            espera.IsRunning = true;
            cifraColection = await ClassesAPI.MusicasAPI.CifraClubClasses.GetCifra(musica.Artista, musica.Musica);

            if (!cifraColection.Error)
            {

                lblCifra.Text = musica.Cifra = cifraColection.Cifra;
                achouCifra = true;
                if (!string.IsNullOrEmpty(musica.Artista))
                {
                    lblMusica.Text = musica.Musica + Environment.NewLine;
                    lblArtista.Text = musica.Artista + Environment.NewLine;
                    musica.MusicaFull = letraMusica.MusicaFull;
                    // The author label is shown only when the search result has an author, but its
                    // text comes from the record.
                    if (!string.IsNullOrEmpty(letraMusica.musicas.FirstOrDefault().autor))
                    {
                        lblCompositor.Text = musica.Autor + Environment.NewLine;
                    }

                    if (cifraColection.Tom == 0)
                    {
                        lblTom.Text = musica.CifraTom = "Tom Original" + Environment.NewLine;
                    }
                    else
                    {
                        lblTom.Text = musica.CifraTom = $"{cifraColection.Tom}{Environment.NewLine}/2 semitons";
                    }
                    if (!string.IsNullOrEmpty(cifraColection.Afinacao))
                    {
                        lblAfinacao.Text = musica.Afinacao = cifraColection.Afinacao + Environment.NewLine;
                    }

                    if (!string.IsNullOrEmpty(cifraColection.Capo))
                    {
                        lblCapo.Text = musica.Capo = "Capo: " + cifraColection.Capo + Environment.NewLine;
                    }
                    if (!string.IsNullOrEmpty(cifraColection.Dicionario))
                    {
                        btnDicionario.CommandParameter = musica.Dicionario = cifraColection.Dicionario;
                        btnDicionario.IsVisible = true;
                    }
                    else
                    {
                        btnDicionario.IsVisible = false;
                    }
                }
                else
                {
                    achouCifra = false;
                    btnDicionario.IsVisible = false;
                }

            }
            else
            {
                lblCifra.Text = "Cifra não encontrada!";
                lblMusica.Text = letraMusica.musicas.FirstOrDefault().nome + Environment.NewLine;
                lblArtista.Text = letraMusica.musicas.FirstOrDefault().artista + Environment.NewLine;
                lblCompositor.Text = letraMusica.musicas.FirstOrDefault().autor + Environment.NewLine;
                achouCifra = false;
            }

            espera.IsVisible = false;
            espera.IsRunning = false;
        }


        /// <summary>
        /// Any change of the slider value, including the reset to 1 at the end of AutoRolagem,
        /// cancels the current source, and a running scroll stops at its next check.
        /// </summary>
        private void Slider_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            if (cancelToken != null)
            {
                cancelToken.Cancel();
            }
        }

        /// <summary>
        /// Scrolls the view down one step every 100 ms until the end, a cancel, or an error. The
        /// step is the slider value divided by 5 and must be over 1, so the slider has to be above
        /// 5: a value of 10 moves 2 units per step, about 20 per second, while 5 or less scrolls
        /// nothing.
        /// </summary>
        async Task AutoRolagem(ScrollView _scroll, Slider _slide)
        {
            var medida = _slide.Value;
            // A zero value is treated as 1, which gives a step of 0.2 and so no scrolling.
            if (medida == 0) medida = 1;
            if (medida > 0)
            {

                medida = (medida / 5);
                double positionAtual = _scroll.ScrollY;

                if (medida > 1)
                {

                    // The token is checked before the loop, so a drag that ended without getting a
                    // fresh source starts nothing. The run keeps its own source, since a later drag
                    // puts a fresh one in the field.
                    var tokenAtual = cancelToken;
                    if (tokenAtual.IsCancellationRequested)
                        return;


                    // The content height is read once before the loop, and the loop compares every
                    // step against that value.
                    double totalScrol = _scroll.ContentSize.Height;
                    try
                    {
                        while (positionAtual <= totalScrol)
                        {
                            positionAtual += medida;
                            Console.WriteLine(positionAtual);
                            // Passing the end scrolls to the bottom, shows a toast and sets the
                            // slider to 1; that change fires Slider_ValueChanged, which cancels
                            // the source.
                            if (positionAtual > totalScrol)
                            {
                                DependencyService.Get<IToast>().Show("Chegou ao final da música!");
                                await _scroll.ScrollToAsync(0, totalScrol, true);
                                await Task.Delay(100);
                                _slide.Value = 1;
                                return;

                            }
                            await _scroll.ScrollToAsync(0, positionAtual, true);
                            await Task.Delay(100);
                            // Checked after each step, so a cancel takes effect within one step of
                            // about 100 ms plus the scroll animation.
                            if (tokenAtual.IsCancellationRequested)
                                break;

                        }
                    }
                    catch (Exception e)
                    {
                        // Any exception ends the run and is only written to the console.
                        Console.WriteLine("Erro: " + e.Message);
                    }


                }
            }
            else
            {
                // Reached only for a negative slider value.
                cancelToken.Cancel();
            }

        }

        /// <summary>
        /// Stops any run in progress, then starts a new one on the current slider value. Only a
        /// value above 1 gets a fresh source; at 1 or below the cancelled one is kept and
        /// AutoRolagem returns without scrolling.
        /// </summary>
        private async void Slider_DragCompleted(object sender, EventArgs e)
        {
            if (cancelToken != null)
            {
                cancelToken.Cancel();
                if (cancelToken.IsCancellationRequested)
                {
                    if (_Slider.Value > 1)
                        cancelToken = new CancellationTokenSource();
                }
            }

            await AutoRolagem(_Scrool, _Slider);
        }

        /// <summary>
        /// Each click changes the sheet's font size by one unit.
        /// </summary>
        private void BtnFontUp_Clicked(object sender, EventArgs e)
        {
            lblCifra.FontSize += 1;
        }

        private void BtnFontDown_Clicked(object sender, EventArgs e)
        {
            lblCifra.FontSize -= 1;
        }
        /// <summary>
        /// The button is disabled while the modal page is pushed, so a second tap cannot push
        /// another. The dictionary text comes from CommandParameter, which the loaders and key
        /// buttons set.
        /// </summary>
        private async void BtnDicionario_Clicked(object sender, EventArgs e)
        {
            btnDicionario.IsEnabled = false;
            var dic = ((Button)sender).CommandParameter.ToString();
            await this.Navigation.PushModalAsync(new MusicaDicionario(dic));
            btnDicionario.IsEnabled = true;
        }

        /// <summary>
        /// Asks for the same sheet one semitone higher. With tomAtual at 0 it becomes 1 and the
        /// request carries 1. A returned sheet replaces the text and the label reads "1/2
        /// semitons"; an empty one moves tomAtual back to 0 and shows a toast.
        /// </summary>
        private async void BtnTomUp_Clicked(object sender, EventArgs e)
        {

            espera.IsRunning = true;
            espera.IsVisible = true;
            var cifraNova = new ClassesAPI.MusicasAPI.CifraClubClasses();
            // The counter is moved before the request, and moved back when the service returns no
            // sheet. The label and cifraColection.Tom follow it only when a sheet comes back.
            tomAtual++;
            var cifra = await cifraNova.MudaTomCurl(cifraColection.Url, cifraColection.CifraID, tomAtual);
            if (!string.IsNullOrEmpty(cifra.Cifra))
            {
                lblCifra.Text = cifraColection.Cifra = cifra.Cifra;

                cifraColection.Tom = tomAtual;
                if (tomAtual == 0)
                {
                    lblTom.Text = "Tom Original" + Environment.NewLine;
                }
                else
                {
                    lblTom.Text = $"{tomAtual}/2 semitons" + Environment.NewLine;
                }

                // The dictionary from the new response replaces the old one, and the button is
                // hidden when none comes back.
                if (!string.IsNullOrEmpty(cifra.Dicionario))
                {
                    btnDicionario.CommandParameter = cifraColection.Dicionario = cifra.Dicionario;
                    btnDicionario.IsVisible = true;
                }
                else
                {
                    btnDicionario.IsVisible = false;
                }
            }
            else
            {
                tomAtual--;
                DependencyService.Get<IToast>().Show("Não há mais tons superiores!");
            }
            espera.IsRunning = false;
            espera.IsVisible = false;
        }

        /// <summary>
        /// Mirror of BtnTomUp_Clicked one semitone down: from 0 it requests -1 and, on success,
        /// shows "-1/2 semitons".
        /// </summary>
        private async void BtnTomDown_Clicked(object sender, EventArgs e)
        {

            espera.IsRunning = true;
            espera.IsVisible = true;
            var cifraNova = new ClassesAPI.MusicasAPI.CifraClubClasses();
            // The counter is moved before the request, and it may go negative. An empty sheet is
            // read as no lower key, and the counter is moved back.
            tomAtual--;
            var cifra = await cifraNova.MudaTomCurl(cifraColection.Url, cifraColection.CifraID, tomAtual);
            if (!string.IsNullOrEmpty(cifra.Cifra))
            {
                lblCifra.Text = cifraColection.Cifra = cifra.Cifra;

                cifraColection.Tom = tomAtual;
                // Coming back to zero from either side shows "Tom Original" again.
                if (tomAtual == 0)
                {
                    lblTom.Text = "Tom Original" + Environment.NewLine;
                }
                else
                {
                    lblTom.Text = $"{tomAtual}/2 semitons" + Environment.NewLine;
                }

                if (!string.IsNullOrEmpty(cifra.Dicionario))
                {
                    btnDicionario.CommandParameter = cifraColection.Dicionario = cifra.Dicionario;
                    btnDicionario.IsVisible = true;
                }
                else
                {
                    btnDicionario.IsVisible = false;
                }
            }
            else
            {
                tomAtual++;
                DependencyService.Get<IToast>().Show("Não há mais tons inferiores!");
            }
            espera.IsRunning = false;
            espera.IsVisible = false;
        }

        /// <summary>
        /// Joins the record's fields into the text that sharing and export use: title, artist,
        /// author, tuning, capo and key, each followed by a line break, then the sheet. Fields from
        /// a download already end in a line break, so those lines come out with a blank line after
        /// them.
        /// </summary>
        StringBuilder ArrumarCifra()
        {
            StringBuilder text = new StringBuilder();
            text.Append(musica.Musica + Environment.NewLine);
            text.Append(musica.Artista + Environment.NewLine);
            text.Append(musica.Autor + Environment.NewLine);
            text.Append(musica.Afinacao + Environment.NewLine);
            text.Append(musica.Capo + Environment.NewLine);
            text.Append(musica.CifraTom + Environment.NewLine);
            text.Append(musica.Cifra);
            return text;
        }
        /// <summary>
        /// Hands the text to ModalPopUp only when achouCifra is true; otherwise a toast says there
        /// is nothing to share.
        /// </summary>
        private async void Compartilhar_Clicked(object sender, EventArgs e)
        {
            if (achouCifra)
            {
                StringBuilder text = ArrumarCifra();
                if (!string.IsNullOrEmpty(text.ToString()))
                {
                    ModalPopUp preparandopopup = new ModalPopUp("Preparando Música...", text, 10);
                    await PopupNavigation.Instance.PushAsync(preparandopopup);
                }
                else
                {
                    DependencyService.Get<IToast>().Show("Não há cifra para compartilhar!");
                }
            }
            else
            {
                DependencyService.Get<IToast>().Show("Não há cifra para compartilhar!");
            }
        }
        /// <summary>
        /// Saves the text as a .txt file in the app cache through ModalPopUp, once storage
        /// permission is granted.
        /// </summary>
        private async void TXT_Clicked(object sender, EventArgs e)
        {
            if (achouCifra)
            {

                // When storage is not granted yet, UtilsPermission.CheckPermissions is called
                // first if no rationale should be shown, and the permission is then requested in
                // every case; the request result is the status used below.
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
                if (status != PermissionStatus.Granted)
                {
                    if (!await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Storage))
                    {
                        status = await UtilsPermission.CheckPermissions(Permission.Storage);
                    }

                    var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Storage);
                    status = results[Permission.Storage];
                }

                // A status other than Unknown or Granted shows an alert and stops. Unknown passes
                // this check but also fails the next one, so nothing happens and no message is
                // shown.
                if ((status != PermissionStatus.Unknown) && (status != PermissionStatus.Granted))
                {
                    await this.DisplayAlert("Permissão não concedida", "Você ainda não permitiu o uso da memória interna no seu celular, Impossível continuar.", "OK");
                    return;
                }
                if (status == PermissionStatus.Granted)
                {


                    // The line break stored at the end of the title is removed so that it does not
                    // become part of the file name, and a slash becomes a hyphen so that the file
                    // stays in the cache folder.
                    var urlSaveTXT = Path.Combine(FileSystem.CacheDirectory, $"{musica.Musica.Replace(Environment.NewLine, "").Replace('/', '-')}.txt");
                    StringBuilder text = ArrumarCifra();
                    if (!string.IsNullOrEmpty(text.ToString()))
                    {
                        ModalPopUp preparandopopup = new ModalPopUp("Preparando Música...", text, urlSaveTXT, 11);
                        await PopupNavigation.Instance.PushAsync(preparandopopup);
                    }
                    else
                    {
                        DependencyService.Get<IToast>().Show("Não há cifra para compartilhar!");
                    }
                }

            }
            else
            {
                DependencyService.Get<IToast>().Show("Não há cifra para compartilhar!");
            }
        }
        /// <summary>
        /// Uses the same permission steps as TXT_Clicked, but the popup receives a bare name rather
        /// than a full file path.
        /// </summary>
        private async void PDF_Clicked(object sender, EventArgs e)
        {
            if (achouCifra)
            {

                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
                if (status != PermissionStatus.Granted)
                {
                    if (!await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Storage))
                    {
                        status = await UtilsPermission.CheckPermissions(Permission.Storage);
                    }

                    var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Storage);
                    status = results[Permission.Storage];
                }
                if ((status != PermissionStatus.Unknown) && (status != PermissionStatus.Granted))
                {
                    await this.DisplayAlert("Permissão não concedida", "Você ainda não permitiu o uso da memória interna no seu celular, Impossível continuar.", "OK");
                    return;
                }
                if (status == PermissionStatus.Granted)
                {

                    StringBuilder text = ArrumarCifra();
                    if (!string.IsNullOrEmpty(text.ToString()))
                    {
                        // The name is the title without its line break and with spaces turned into
                        // underscores, so "Asa Branca" plus a line break gives "Asa_Branca";
                        // repeated spaces leave a single underscore.
                        var nomeMusica = musica.Musica.Replace(Environment.NewLine, "");
                        char[] delim = { ' ' };
                        nomeMusica = string.Join("_", nomeMusica.Split(delim, StringSplitOptions.RemoveEmptyEntries));
                        ModalPopUp preparandopopup = new ModalPopUp("Preparando Música...", text, nomeMusica, 12);
                        await PopupNavigation.Instance.PushAsync(preparandopopup);
                    }
                    else
                    {
                        DependencyService.Get<IToast>().Show("Não há cifra para compartilhar!");
                    }
                }

            }
            else
            {
                DependencyService.Get<IToast>().Show("Não há cifra para compartilhar!");
            }
        }
        /// <summary>
        /// Shares the song as a TBMusicasShare record rather than as text: artist, author and title
        /// with line breaks removed, plus MusicaFull, with Ordem set to 0.
        /// </summary>
        private async void LC_Clicked(object sender, EventArgs e)
        {
            if (achouCifra)
            {

                if (musica != null)
                {
                    ClassesBanco.TBMusicasShare shareMusica = new ClassesBanco.TBMusicasShare();
                    shareMusica.Artista = musica.Artista.Replace(Environment.NewLine, "");
                    shareMusica.Autor = musica.Autor.Replace(Environment.NewLine, "");
                    shareMusica.Musica = musica.Musica.Replace(Environment.NewLine, "");
                    shareMusica.MusicaFull = musica.MusicaFull;
                    shareMusica.Ordem = 0;

                    ModalPopUp compartilhando = new ModalPopUp("Preparando Música...", shareMusica, 13);
                    await PopupNavigation.Instance.PushAsync(compartilhando);
                }
                else
                {
                    DependencyService.Get<IToast>().Show("Não há cifra para compartilhar!");
                }
            }
            else
            {
                DependencyService.Get<IToast>().Show("Não há cifra para compartilhar!");
            }
        }
        /// <summary>
        /// Toggles the options panel. Showing it fades it in and starts a one-shot 5-second timer
        /// (returning false stops the timer) that fades it out and hides it if it is still visible;
        /// hiding it fades and hides straight away.
        /// </summary>
        private async void OpcoesExibir()
        {
            if (!stackFuncoes.IsVisible)
            {
                stackFuncoes.IsVisible = true;
                // FadeTo is not awaited, so the next lines run while the fade is still going.
                stackFuncoes.FadeTo(1, 200);
                Device.StartTimer(new TimeSpan(0, 0, 5), () =>
                {
                    if (stackFuncoes.IsVisible)
                    {
                        stackFuncoes.FadeTo(0, 200);
                        stackFuncoes.IsVisible = false;
                    }
                    return false;
                });

            }
            else
            {
                stackFuncoes.FadeTo(0, 200);
                stackFuncoes.IsVisible = false;
            }
        }
        /// <summary>
        /// A tap on the page opens or closes the options panel, but only when a sheet was loaded.
        /// </summary>
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (achouCifra)
            {
                OpcoesExibir();
            }
        }
    }
}
