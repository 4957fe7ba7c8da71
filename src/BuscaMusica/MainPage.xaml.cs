/*
 * Runs the song search page, where a lyric fragment is typed or spoken and matching songs come
 * back from LetrasBR. Typed text and speech results both go through the same flow: StartQuery
 * resets the screen and gives the list a fresh collection, Busca fills that collection, and
 * EndQuery restores the controls. The shared field listaMusicasencontradas is the list's
 * ItemsSource, so StartQuery must run before Busca for each search. Each result row can be
 * expanded to open the full lyrics in a popup, or to add the song to a repertoire.
 */
using System;
using System.ComponentModel;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;
using Repertorio.ClassesAPI.MusicasAPI;
using System.Collections.ObjectModel;
using Repertorio.ClassesBanco;
using Repertorio.ClassesAPI.MusicasAPI.LyricsFreak;
using Repertorio.Repe;
using Xamarin.Forms.Internals;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;

namespace Repertorio.BuscaMusica
{
    [DesignTimeVisible(false)]
    public partial class MainPage : ContentPage
    {
        private ISpeechToText _speechRecongnitionInstance;
        /// <summary>
        /// Holds the results of the current search only, because StartQuery swaps in a new instance
        /// and rebinds the list at the start of each query.
        /// </summary>
        public ObservableCollection<Repertorio.ClassesAPI.MusicasAPI.LetrasBR.Doc> listaMusicasencontradas =
            new ObservableCollection<Repertorio.ClassesAPI.MusicasAPI.LetrasBR.Doc>();
        /// <summary>
        /// Starts as a detached layout, so the first row tap can compare against it and hide it
        /// with no null check.
        /// </summary>
        private StackLayout previousStack = new StackLayout();


        public MainPage()
        {
            InitializeComponent();
            if (Device.RuntimePlatform == Device.Android)
            {
                adMobView.AdUnitId = AdMobView.buscarMusicaAndroid;
            }
            else if (Device.RuntimePlatform == Device.iOS)
            {
                adMobView.AdUnitId = AdMobView.admobIOS;
            }

            // Binds the initial empty collection so the list has a source before the first search.
            LV1.ItemsSource = listaMusicasencontradas;

            try
            {
                // Any exception here only hides the voice button. The typed search still works
                // without speech recognition.
                this._speechRecongnitionInstance =
                    DependencyService.Get<ISpeechToText>(DependencyFetchTarget
                        .GlobalInstance); // Instance to listen back to the results
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
                btnBuscaVoz.IsVisible = false;
            }

            // The handler runs the search up to its first await and then disables the voice
            // button. For an empty result, EndQuery first re-enables the button and this line
            // disables it again. It stays disabled until the "Final" message arrives.
            MessagingCenter.Subscribe<ISpeechToText, string>(this, "STT", (sender, args) =>
            {
                SpeechToTextFinalResultRecieved(args);
                btnBuscaVoz.IsEnabled = false;
            });
            MessagingCenter.Subscribe<ISpeechToText>(this, "Final", (sender) => { btnBuscaVoz.IsEnabled = true; });
            // Uses the same "STT" key but a different sender type, so it is a separate
            // subscription. It searches without touching the voice button.
            MessagingCenter.Subscribe<IMessageSender,string>(this, "STT", (sender, args) =>
            {
                SpeechToTextFinalResultRecieved(args);
            });
        }

        protected override void OnAppearing()
        {
            RepAnimations.ShakeAnimationLong(btnQueryAll);
            RepAnimations.ShakeAnimationLong(btnQueryAll);
            RepAnimations.ShakeAnimationLong(btnQueryAll);
            RepAnimations.ShakeAnimationLong(btnQueryAll);
            base.OnAppearing();
        }

        /// <summary>
        /// Returns true only when at least one result passes the filter. It counts the collection
        /// that StartQuery replaced, so earlier searches do not count. A failed request is logged
        /// and reported as "not found".
        /// </summary>
        async Task<bool> Busca(string args)
        {
            bool encontrouMusica = false;
            var api = new LetrasBR();
            try
            {
                var ret = await api.getMusicbyTrecho(args);

                foreach (var msc in ret.response.docs)
                {
                    // Drops entries that lack an artist or title or whose imu is not positive. If
                    // all five results fail this check, the list stays empty and the method
                    // returns false.
                    if (!string.IsNullOrEmpty(msc.art) && !string.IsNullOrEmpty(msc.txt) && msc.imu > 0)
                    {
                        listaMusicasencontradas.Add(msc);          
                    }
                }

                if (listaMusicasencontradas.Count > 0)
                {
                    encontrouMusica = true;
                }
            }
            catch (Exception ex)
            {

                System.Console.WriteLine(ex.Message);
            }

            return encontrouMusica;
        }

        /// <summary>
        /// Disables both search buttons so a second query cannot add rows to the same collection
        /// while one is running.
        /// </summary>
        void StartQuery()
        {
            espera.IsRunning = true;
            espera.IsVisible = true;

            lblNaoEncontrou.IsVisible = false;
            framNaoEncontrou.IsVisible = false;
            LV1.IsVisible = true;
            btnBuscaTexto.IsEnabled = false;
            btnBuscaVoz.IsEnabled = false;
            listaMusicasencontradas = new ObservableCollection<ClassesAPI.MusicasAPI.LetrasBR.Doc>();
            LV1.ItemsSource = listaMusicasencontradas;
        }

        void EndQuery()
        {
            espera.IsRunning = false;
            espera.IsVisible = false;
            btnBuscaTexto.IsEnabled = true;
            btnBuscaVoz.IsEnabled = true;
            LV1.ItemsSource = listaMusicasencontradas;
        }

        /// <summary>
        /// Mirrors BtnBuscaTexto_Clicked but takes the recognized text and writes it into the entry
        /// so the user sees what was heard.
        /// </summary>
        private async void SpeechToTextFinalResultRecieved(string args)
        {
            StartQuery();

            txtTrecho.Text = args;
            // Empty speech shakes the query area and ends the query without calling the API.
            if (string.IsNullOrEmpty(args))
            {
                RepAnimations.ShakeAnimation(stackQuery);
                EndQuery();
                return;
            }

            if (!await Busca(args))
            {
                lblNaoEncontrou.IsVisible = true;
                framNaoEncontrou.IsVisible = true;
                LV1.IsVisible = false;
            }

            EndQuery();
        }

        void BtnBuscaVoz_Clicked(object sender, EventArgs e)
        {
            try
            {
                _speechRecongnitionInstance.StartSpeechToText();
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }


            // On iOS the button stays disabled after starting recognition until a message handler
            // re-enables it.
            if (Device.RuntimePlatform == Device.iOS)
                btnBuscaVoz.IsEnabled = false;
        }

        async void BtnBuscaTexto_Clicked(object sender, EventArgs e)
        {
            StartQuery();

            var trecho = txtTrecho.Text;

            if (string.IsNullOrEmpty(trecho))
            {
                RepAnimations.ShakeAnimation(stackQuery);
                EndQuery();
                return;
            }

            if (!await Busca(trecho))
            {
                lblNaoEncontrou.IsVisible = true;
                framNaoEncontrou.IsVisible = true;
                LV1.IsVisible = false;
            }

            EndQuery();
        }

        /// <summary>
        /// Disables the tapped button while the popup is pushed so repeated taps cannot open
        /// several popups. Its CommandParameter must be the row's Doc, or the cast throws.
        /// </summary>
        private async void Button_Clicked(object sender, EventArgs e)
        {
            var btn = (Button) sender;
            btn.IsEnabled = false;
            var ret = (Repertorio.ClassesAPI.MusicasAPI.LetrasBR.Doc) btn.CommandParameter;

            if (ret != null)
            {
                try
                {
                    var lerMusicaCompleta = new ModalPopUp("Carregando Música...", 1, ret);
                    await PopupNavigation.Instance.PushAsync(lerMusicaCompleta);
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine(ex.Message);
                }


                btn.IsEnabled = true;
            }

            // Re-enables the button even when no Doc was attached.
            btn.IsEnabled = true;
        }

        /// <summary>
        /// Toggles the tapped row's button panel and keeps at most one panel open. Opening a new
        /// panel hides the one stored in previousStack and then replaces it.
        /// </summary>
        private async void ViewCell_Tapped(object sender, EventArgs e)
        {
            var stack = (StackLayout) ((ViewCell) sender).FindByName("stackButtons");

            if (stack.IsVisible)
            {
                stack.Opacity = 0;
                stack.IsVisible = false;
            }
            else
            {
                stack.IsVisible = true;

                // Opacity is reset to 0 before the 500 ms fade so the panel always fades in from
                // hidden.
                stack.Opacity = 0;
                await stack.FadeTo(1, 500);

                // Scrolls the row into view only after the fade, since the panel adds height to
                // the row.
                LV1.ScrollTo(((ViewCell) sender).BindingContext, ScrollToPosition.MakeVisible, true);

                if (previousStack != stack)
                {
                    previousStack.Opacity = 0;
                    previousStack.IsVisible = false;

                    previousStack = stack;
                }
            }

            ((ViewCell) sender).ForceUpdateSize();
        }

        private async void BtnQueryAll_Clicked(object sender, EventArgs e)
        {
            // The fade-out finishes before the button is hidden, and the search box is made
            // visible before it fades in, because a hidden view would not show its fade.
            await btnQueryAll.FadeTo(0, 500);
            btnQueryAll.IsVisible = false;

            SearchBox.IsVisible = true;
            await SearchBox.FadeTo(1, 200);
        }

        /// <summary>
        /// Reverses BtnQueryAll_Clicked, and the swipe handler below does the same.
        /// </summary>
        private async void BtnHide_Clicked(object sender, EventArgs e)
        {
            await SearchBox.FadeTo(0, 500);
            SearchBox.IsVisible = false;

            btnQueryAll.IsVisible = true;
            await btnQueryAll.FadeTo(1, 200);
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Hiding the clear icon here matches what TxtTrecho_TextChanged would also set for
            // empty text.
            txtTrecho.Text = string.Empty;
            imageClear.IsVisible = false;
        }

        private async void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
        {
            await SearchBox.FadeTo(0, 500);
            SearchBox.IsVisible = false;

            btnQueryAll.IsVisible = true;
            await btnQueryAll.FadeTo(1, 200);
        }

        private void TxtTrecho_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtTrecho.Text))
                imageClear.IsVisible = false;
            else
                imageClear.IsVisible = true;
        }

        /// <summary>
        /// Copies the chosen result into a new TBMusicas with an empty author and Online set to
        /// true. It then opens the repertoire picker as a modal page, with the button disabled
        /// while the page is pushed.
        /// </summary>
        private async void BtnAdicionar_Clicked(object sender, EventArgs e)
        {
            var btn = (Button) sender;
            btn.IsEnabled = false;
            var ret = (Repertorio.ClassesAPI.MusicasAPI.LetrasBR.Doc) btn.CommandParameter;

            if (ret != null)
            {
                try
                {
                    TBMusicas music = new TBMusicas();

                    music.Musica = ret.txt;
                    music.Artista = ret.art;
                    music.MusicaFull = ret.full_txt;
                    music.Autor = String.Empty;
                    music.Online = true;

                    await Navigation.PushModalAsync(new RepertorioEscolher(music));
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine(ex.Message);
                }


                btn.IsEnabled = true;
            }

            btn.IsEnabled = true;
        }
    }
}
