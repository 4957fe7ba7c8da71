/*
 * Shows one song's lyrics page. Title, artist, author and lyrics come either from a lyrics-search
 * result or from a stored song record, and both paths fill the musica model that the share, export
 * and translation actions read. Buttons open the song's video in a browser, switch between lyrics
 * and translation, resize the lyric text, and hand the song to a popup for plain sharing, a TXT or
 * PDF export, or a share record. A slider drives automatic scrolling, and a shared cancellation
 * source lets each new drag stop the loop started by an earlier one. Tapping the page shows a
 * function panel that hides itself after five seconds.
 */
using HtmlAgilityPack;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Repertorio.ClassesAPI.MusicasAPI.LetrasBR;
using Repertorio.ClassesBanco;
using Rg.Plugins.Popup.Services;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;
using PermissionStatus = Plugin.Permissions.Abstractions.PermissionStatus;

namespace Repertorio.BuscaMusica
{
    public partial class MusicaLetra : ContentPage
    {
        /// <summary>
        /// Video id of the current song. Only the two result-based loaders set it, and they use it
        /// to build the button's watch link.
        /// </summary>
        string youtubeMusic = string.Empty;

        /// <summary>
        /// Search result passed to the result-based constructors. Only its first song entry and its
        /// MusicaFull are read.
        /// </summary>
        LetrasdeMusica letraMusica;
        /// <summary>
        /// The song that the share, export and translation actions read. The database constructors
        /// receive it. The result-based loaders create it only when the first entry has lyrics, so
        /// otherwise it stays null and the share and export actions report that there is no song.
        /// </summary>
        TBMusicas musica;

        /// <summary>
        /// True while lblLetra shows the translation. TraduzirFuncao flips it on each toggle, and
        /// nothing else resets it.
        /// </summary>
        bool traducao = false;

        /// <summary>
        /// Shared by the slider handlers and AutoRolagem. Cancelling it stops a running scroll loop
        /// at its next check, and Slider_DragCompleted replaces it with a fresh source before
        /// starting a new run.
        /// </summary>
        CancellationTokenSource cancelToken = new CancellationTokenSource();
        Task RolagemTask;

        //Construtor da Nuvem com Lista Completa
        public MusicaLetra(LetrasdeMusica letraMusica)
        {
            InitializeComponent();

            // Picks the ad unit by platform. On any other platform the unit id is left unchanged.
            if (Device.RuntimePlatform == "Android")
            {
                adMobView.AdUnitId = AdMobView.letraAndroid;

            }
            else if (Device.RuntimePlatform == "iOS")
            {
                adMobView.AdUnitId = AdMobView.admobIOS;
            }

            this.letraMusica = letraMusica; 
            // Fills the labels and builds musica from the first song of the result.
            getLetra();
        }

        //Construtor da Nuvem com ordem
        public MusicaLetra(LetrasdeMusica letraMusica, int ordem)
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

            this.letraMusica = letraMusica; 
            // The order number is shown as a prefix on the title. For example, ordem 3 with the
            // title "Song" gives "3) Song".
            getLetra(ordem);
        }

        //Construtor do Banco de música
        public MusicaLetra(TBMusicas musica)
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

            this.musica = musica; 
            // The record already holds every field, so the labels are filled straight from it.
            getLetra2();
        }

        //Construtor do Banco de música
        public MusicaLetra(TBMusicas musica, int ordem)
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

            this.musica = musica; 
            getLetra2(ordem);
        } 

        //Get com URL
        private void getLetra()
        {
            // Everything below depends on the first entry having lyrics. Without lyrics, musica is
            // not created and both the video and translate buttons are hidden.
            if (!string.IsNullOrEmpty(letraMusica.musicas.FirstOrDefault().letra))
            {

                //Letra da Música
                musica = new TBMusicas();
                lblLetra.Text = musica.Letra = letraMusica.musicas.FirstOrDefault().letra;

                //Artista da Música
                if (!string.IsNullOrEmpty(letraMusica.musicas.FirstOrDefault().artista))
                {
                    // The chained assignments also store the trailing newline in musica, so
                    // Musica, Artista and Autor carry it. The TXT, PDF and share-record handlers
                    // strip it again.
                    lblMusica.Text = musica.Musica = letraMusica.musicas.FirstOrDefault().nome + Environment.NewLine;
                    musica.MusicaFull = letraMusica.MusicaFull;
                    lblArtista.Text = musica.Artista = letraMusica.musicas.FirstOrDefault().artista + Environment.NewLine;
                    // Without an author the label keeps its current text. Autor is set to empty,
                    // so the share text gets an empty line in its place.
                    if(!string.IsNullOrEmpty(letraMusica.musicas.FirstOrDefault().autor)){
                        lblCompositor.Text = musica.Autor = letraMusica.musicas.FirstOrDefault().autor + Environment.NewLine;
                    }else { musica.Autor = string.Empty; }

                    // Language and translation are copied only when an artist is present.
                    // Otherwise they stay unset and the translate button's visibility is not
                    // changed here.
                    if (!string.IsNullOrEmpty(letraMusica.musicas.FirstOrDefault().idioma))
                    {
                        musica.Idioma = letraMusica.musicas.FirstOrDefault().idioma;
                    }
                    else { musica.Idioma = string.Empty; }

                    if (!string.IsNullOrEmpty(letraMusica.musicas.FirstOrDefault().TraducaoLC))
                    {
                        musica.TraducaoLC = letraMusica.musicas.FirstOrDefault().TraducaoLC;
                        btnTraduzir.IsVisible = true;
                    }
                    else { musica.TraducaoLC = string.Empty; btnTraduzir.IsVisible = false; }

                }

                // This check runs whether or not an artist was found. A missing id hides the
                // button and stores an empty id.
                if (!string.IsNullOrEmpty(letraMusica.musicas.FirstOrDefault().videoYT))
                {
                    youtubeMusic = musica.Youtube = letraMusica.musicas.FirstOrDefault().videoYT;

                    // The button carries the full watch link built from the id, and
                    // BtnYoutube_Clicked opens it.
                    btnYoutube.CommandParameter = string.Format("https://www.youtube.com/watch?v={0}", youtubeMusic);
                }
                else { btnYoutube.IsVisible = false; musica.Youtube = string.Empty; }
            }            
            else { btnYoutube.IsVisible = btnTraduzir.IsVisible = false; }

        }

        //Get com Banco
        private void getLetra2()
        {
            // The newlines are added only to the label text. Unlike the result-based loaders, this
            // leaves the record's own fields unchanged.
            lblMusica.Text = musica.Musica + Environment.NewLine;
            lblLetra.Text = musica.Letra;
            lblArtista.Text = musica.Artista + Environment.NewLine;
            lblCompositor.Text = musica.Autor + Environment.NewLine;

            // An empty video id hides the button; otherwise the button gets the watch link.
            if (!string.IsNullOrEmpty(musica.Youtube))
            {
                this.btnYoutube.CommandParameter = string.Format("https://www.youtube.com/watch?v={0}", musica.Youtube);
            }
            else
                this.btnYoutube.IsVisible = false;

            // The translate button is shown only when the record has a translation.
            if (!string.IsNullOrEmpty(musica.TraducaoLC))
            {
                btnTraduzir.IsVisible = true;
            }
            else
            {
                btnTraduzir.IsVisible = false;
            }
        }

        //Get com URL e ordem
        private void getLetra(int ordem)
        {
            // Works like getLetra with two differences: the title is stored without a newline and
            // shown with the order prefix, and language and translation are copied even when there
            // is no artist.
            if (!string.IsNullOrEmpty(letraMusica.musicas.FirstOrDefault().letra))
            {

                //Letra da Música
                musica = new TBMusicas();
                lblLetra.Text = musica.Letra = letraMusica.musicas.FirstOrDefault().letra;

                //Artista da Música
                if (!string.IsNullOrEmpty(letraMusica.musicas.FirstOrDefault().artista))
                {
                    musica.Musica = letraMusica.musicas.FirstOrDefault().nome;
                    lblMusica.Text = $"{ordem}) {musica.Musica}" + Environment.NewLine;
                    musica.MusicaFull = letraMusica.MusicaFull;
                    lblArtista.Text = musica.Artista = letraMusica.musicas.FirstOrDefault().artista + Environment.NewLine;

                    if(!string.IsNullOrEmpty(letraMusica.musicas.FirstOrDefault().autor))
                    {
                        lblCompositor.Text = musica.Autor = letraMusica.musicas.FirstOrDefault().autor + Environment.NewLine;
                    }
                    else { musica.Autor = string.Empty; }

                    
                }

                if (!string.IsNullOrEmpty(letraMusica.musicas.FirstOrDefault().idioma))
                {
                    musica.Idioma = letraMusica.musicas.FirstOrDefault().idioma;
                } else { musica.Idioma = string.Empty; }

                if (!string.IsNullOrEmpty(letraMusica.musicas.FirstOrDefault().TraducaoLC))
                {
                    musica.TraducaoLC = letraMusica.musicas.FirstOrDefault().TraducaoLC;
                    btnTraduzir.IsVisible = true;
                } else { musica.TraducaoLC = string.Empty; btnTraduzir.IsVisible = false; }

                if (!string.IsNullOrEmpty(letraMusica.musicas.FirstOrDefault().videoYT))
                {
                    youtubeMusic = musica.Youtube = letraMusica.musicas.FirstOrDefault().videoYT;

                    btnYoutube.CommandParameter = string.Format("https://www.youtube.com/watch?v={0}", youtubeMusic);
                }
                else { btnYoutube.IsVisible = false; musica.Youtube = string.Empty; }
            }
            else { btnYoutube.IsVisible = btnTraduzir.IsVisible = false; }

        }

        //Get com banco e ordem
        private void getLetra2(int ordem)
        {
            // For example, ordem 2 gives "2) " followed by the stored title. The record's own
            // title is not changed.
            lblMusica.Text = $"{ordem}) {musica.Musica}" + Environment.NewLine;
            lblLetra.Text = musica.Letra;
            lblArtista.Text = musica.Artista + Environment.NewLine;
            lblCompositor.Text = musica.Autor + Environment.NewLine;

            if (!string.IsNullOrEmpty(musica.Youtube))
            {
                this.btnYoutube.CommandParameter = string.Format("https://www.youtube.com/watch?v={0}", musica.Youtube);
            }
            else
                this.btnYoutube.IsVisible = false;

            if (!string.IsNullOrEmpty(musica.TraducaoLC))
            {
                btnTraduzir.IsVisible = true;
            }
            else
            {
                btnTraduzir.IsVisible = false;
            }
        }

        /// <summary>
        /// Any change of the slider cancels the current source, so a running scroll stops after its
        /// current step. This handler makes no new source; Slider_DragCompleted does that.
        /// </summary>
        private void Slider_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            if (cancelToken != null)
            {
                cancelToken.Cancel();
            }

           
        }

        /// <summary>
        /// Scrolls the view down by a step derived from the slider: one animated scroll, then a 100
        /// ms pause, repeated. It stops at the end of the content or when the source it captured is
        /// cancelled.
        /// </summary>
        async Task AutoRolagem(ScrollView _scroll, Slider _slide)
        {
            //Definir a função da rolagem automática como um método para podermos passar a scroll view e a medida como parametro
            // criar uma cancel token que só será cancelado caso alteremos o valor do controle deslizante, parando a rolagem automática
            // caso seja movido a um valor maior que 0, rodar a sugunda parte da função

            //Definir a rolagem
            double medida = _slide.Value;

            // A zero slider becomes 1. That still gives a step of 0.2, which is below the
            // scrolling threshold.
            if (medida == 0)
            {
                medida = 1;
            }


            if (medida > 0)
            {

                // The step is a fifth of the slider value, and scrolling happens only when the
                // step exceeds 1, so the slider must be above 5. A value of 10 gives a step of 2
                // units; 25 gives 5.
                medida = medida / 5;

                //Definir a posição atual da rolagem
                double positionAtual = _scroll.ScrollY;



                //Definir a velocidade da rolagem, caso maior que 1
                if (medida > 1)
                {

                    // The token is checked again inside the loop after each step, because the
                    // slider can be moved while a scroll is running. The run keeps its own source,
                    // since a later drag puts a fresh one in the field.
                    var tokenAtual = cancelToken;
                    // If the source was already cancelled before the loop, the run ends without
                    // scrolling.
                    if (tokenAtual.IsCancellationRequested)
                    {
                        return;
                    }


                    //Defnir o tamanho total da rolagem
                    double totalScrol = _scroll.ContentSize.Height;
                    // The content height was read once before this point, so content that grows
                    // during the run does not move the target.
                    try
                    {
                        //Fazer um while enquanto
                        while (positionAtual <= totalScrol)
                        {
                            //Fazer a soma da medida e da posição atual para atualizar a posição da rolagem
                            positionAtual = positionAtual + medida;

                            Console.WriteLine(positionAtual);

                            // The step that would pass the end instead scrolls to the content
                            // height, shows a toast and sets the slider to 1, a value whose step
                            // is too small to scroll.
                            if (positionAtual > totalScrol)
                            {
                                DependencyService.Get<IToast>().Show("Chegou ao final da música!");

                                await _scroll.ScrollToAsync(0, totalScrol, true);
                                await Task.Delay(100);
                                _slide.Value = 1;

                                return;
                            }
                            else
                            {
                                //Mandar a scroll rolar para a nova posição
                                await _scroll.ScrollToAsync(0, positionAtual, true);

                                // The pause and the step size together set the scrolling speed.
                                await Task.Delay(100);

                                //Verificar por fim se o cancelToken está acionado, caso esteja,
                                //sair da rolagem
                                if (tokenAtual.IsCancellationRequested)
                                {
                                    // The check comes after the pause, so a cancel that arrives
                                    // mid-step still lets that step finish.
                                    break;
                                }

                            }

                        }
                    }

                    catch (Exception e)
                    {
                        // A failure while scrolling or showing the toast is only written to the
                        // console, and the run ends.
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
        /// Cancels the run in progress, then starts a new one with the slider's current value. A
        /// new source is made only when the value is above 1; otherwise the cancelled one stays in
        /// the field, and such a value gives a step too small to scroll anyway.
        /// </summary>
        private async void Slider_DragCompleted(object sender, EventArgs e)
        {

            if (cancelToken != null)
            {
                cancelToken.Cancel();

                // Cancel has just set this flag, so this branch is taken whenever the source
                // exists.
                if (cancelToken.IsCancellationRequested)
                {
                    if (_Slider.Value > 1)
                    {
                        cancelToken = new CancellationTokenSource();
                    }
                }
            }

            // The run is awaited, so this handler stays pending until the scroll ends or is
            // cancelled. A later drag cancels this run's source and starts its own run.
            await AutoRolagem(_Scrool, _Slider);
        }

        private void BtnFontUp_Clicked(object sender, EventArgs e)
        {
            // Each click changes the lyric font size by one unit.
            lblLetra.FontSize += 1;
        }

        private void BtnFontDown_Clicked(object sender, EventArgs e)
        {
            lblLetra.FontSize -= 1;
        }

        private async void BtnYoutube_Clicked(object sender, EventArgs e)
        {
            // The sender's command parameter is the watch link set by the loaders. It opens in the
            // system-preferred browser with the title shown.
            await Browser.OpenAsync(((Button)sender).CommandParameter.ToString(), new BrowserLaunchOptions
            {
                LaunchMode = BrowserLaunchMode.SystemPreferred,
                TitleMode = BrowserTitleMode.Show,
                PreferredToolbarColor = Color.AliceBlue,
                PreferredControlColor = Color.Violet
            });
        }

        /// <summary>
        /// Builds the plain share text in the order title, artist, author, lyrics. It never
        /// includes the translation. A result with no lyrics has no song, and the text is empty.
        /// </summary>
        private StringBuilder ArrumarMusica()
        {
            StringBuilder s = new StringBuilder();
            if (musica == null) return s;

            //Montar a música para gerar o arquivo TXT
            s.Append(musica.Musica + Environment.NewLine);
            s.Append(musica.Artista + Environment.NewLine);
            s.Append(musica.Autor + Environment.NewLine);
            s.Append(musica.Letra + Environment.NewLine);

            return s;

        }

        /// <summary>
        /// Builds the same text as ArrumarMusica. When a translation exists, it asks the user and,
        /// on yes, appends it after two blank lines, a TRADUÇÃO heading and one more blank line.
        /// The dialog is awaited, so callers wait for the answer.
        /// </summary>
        private async Task<StringBuilder> ArrumarMusica2()
        {
            StringBuilder s = new StringBuilder();
            if (musica == null) return s;

            //Montar a música para gerar o arquivo TXT
            s.Append(musica.Musica + Environment.NewLine);
            s.Append(musica.Artista + Environment.NewLine);
            s.Append(musica.Autor + Environment.NewLine);
            s.Append(musica.Letra + Environment.NewLine);

            if (!string.IsNullOrEmpty(musica.TraducaoLC))
            {
                if (await DisplayAlert("Tradução", "Incluir a tradução da letra?", "Sim", "Não"))
                {
                    s.Append(Environment.NewLine);
                    s.Append(Environment.NewLine);
                    s.Append("TRADUÇÃO" + Environment.NewLine);
                    s.Append(Environment.NewLine);
                    s.Append(musica.TraducaoLC + Environment.NewLine);
                    s.Append(Environment.NewLine);

                }
            }

            return s;

        }

        private async void Compartilhar_Clicked(object sender, EventArgs e)
        {
            // Plain sharing uses the version without translation, so no question is asked.
            StringBuilder s = ArrumarMusica();

            // The text is empty only when there is no song, a result with no lyrics.
            if (!string.IsNullOrEmpty(s.ToString()))
            {
                // The popup receives the text and a mode number. The export handlers pass other
                // numbers and extra arguments.
                ModalPopUp modal = new ModalPopUp("Preparando Música...", s,10);
                await PopupNavigation.Instance.PushAsync(modal);
            }
            else
            {
                DependencyService.Get<IToast>().Show("Não há música para compartilhar!");
            }



        }

        private async void TXT_Clicked(object sender, EventArgs e)
        {

            // Storage permission is checked first. When it is not granted, the helper is called
            // only if no rationale should be shown. The permission is then requested in any case,
            // and the request's result replaces whatever the helper returned.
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

            // Every other status skips the export. An Unknown status shows no alert.
            if (status == PermissionStatus.Granted)
            {
                // The file goes to the app cache. Newlines are removed from the title so that the
                // name stays on one line, and a slash becomes a hyphen so that it stays in the cache.
                string fileName = System.IO.Path.Combine(FileSystem.CacheDirectory, $"{musica?.Musica?.Replace(Environment.NewLine, "").Replace('/', '-')}.txt");

                // Built after the file name and awaited, because it may ask about the translation.
                StringBuilder s = await ArrumarMusica2();

                if (!string.IsNullOrEmpty(s.ToString()))
                {
                    ModalPopUp modal = new ModalPopUp("Preparando Música...", s, fileName,11);
                    await PopupNavigation.Instance.PushAsync(modal);
                }
                else
                {
                    DependencyService.Get<IToast>().Show("Não há música para compartilhar!");
                }
            }
            else if (status != PermissionStatus.Unknown)
            {
                // Refused states get an alert explaining that internal storage access is needed.
                await DisplayAlert("Permissão não concedida", "Você ainda não permitiu o uso da memória interna no seu celular, Impossível continuar.", "OK");
            }
        }

        private async void PDF_Clicked(object sender, EventArgs e)
        {
            // Uses the same permission flow as TXT_Clicked; the final status is the request's
            // result.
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

            if (status == PermissionStatus.Granted)
            {
                // May ask about the translation before the PDF is prepared.
                StringBuilder s = await ArrumarMusica2();

                if (!string.IsNullOrEmpty(s.ToString()))
                {
                    // Reached only when the text is non-empty, which means musica is set. The
                    // title loses its newlines, and runs of spaces become single underscores with
                    // leading and trailing spaces dropped: "  My  Song " gives "My_Song". Unlike
                    // the TXT path, no folder or extension is added here.
                    string musicaPDF = musica.Musica?.Replace(Environment.NewLine, "") ?? "";
                    var split = musicaPDF.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                    musicaPDF = string.Join("_", split);

                    ModalPopUp modal = new ModalPopUp("Preparando Música...", s,musicaPDF,12);
                    await PopupNavigation.Instance.PushAsync(modal);
                }
                else
                {
                    DependencyService.Get<IToast>().Show("Não há música para compartilhar!");
                }


            }
            else if (status != PermissionStatus.Unknown)
            {
                await DisplayAlert("Permissão não concedida", "Você ainda não permitiu o uso da memória interna no seu celular, Impossível continuar.", "OK");
            }

        }

        private async void LC_Clicked(object sender, EventArgs e)
        {
            // Sends only title, artist, author and MusicaFull, with newlines stripped and order 0.
            // No lyrics or translation are included.
            if (musica != null)
            {
                TBMusicasShare shareMusica = new TBMusicasShare();
                shareMusica.Artista = musica.Artista?.Replace(Environment.NewLine, "");
                shareMusica.Autor = musica.Autor?.Replace(Environment.NewLine, "");
                shareMusica.Musica = musica.Musica?.Replace(Environment.NewLine, "");
                shareMusica.MusicaFull = musica.MusicaFull;
                shareMusica.Ordem = 0;

                ModalPopUp modal = new ModalPopUp("Preparando Música...", shareMusica,13);
                await PopupNavigation.Instance.PushAsync(modal);
            }
            else
            {
                DependencyService.Get<IToast>().Show("Não há música para compartilhar!");
            }
        }

        /// <summary>
        /// Toggles lblLetra between the translation and the lyrics. With no translation nothing
        /// changes and the flag stays as it is.
        /// </summary>
        private void TraduzirFuncao()
        {
            if (!string.IsNullOrEmpty(musica.TraducaoLC))
            {
                if (!traducao)
                {
                    lblLetra.Text = musica.TraducaoLC;
                    traducao = true;
                }
                else
                {
                    lblLetra.Text = musica.Letra;
                    traducao = false;
                }
            }
        }

        private void BtnTraduzir_Clicked(object sender, EventArgs e)
        {
            TraduzirFuncao();
        }

        /// <summary>
        /// When hidden, the panel is shown with a fade-in and a one-shot five-second timer starts
        /// that hides it if it is still visible. A tap while it is visible hides it at once.
        /// </summary>
        private async void OpcoesExibir()
        {
            if (!stackFuncoes.IsVisible)
            {
                stackFuncoes.IsVisible = true;

                stackFuncoes.FadeTo(1, 200);

                Device.StartTimer(new TimeSpan(0, 0, 5), () =>
                {
                    if (stackFuncoes.IsVisible)
                    {
                        stackFuncoes.FadeTo(0, 200);

                        stackFuncoes.IsVisible = false;
                    }

                    // Returning false stops the timer after this single run. A later hide does not
                    // stop a timer from an earlier show, so that timer can close a panel shown
                    // again within those five seconds.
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
        /// Any tap on the page toggles the panel.
        /// </summary>
        private void TapGestureRecognizer_Tapped(object sender, System.EventArgs e)
        {
            OpcoesExibir();
        }
    }
}
