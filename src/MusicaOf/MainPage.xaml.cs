/*
 * Shows the songs saved for offline use, loaded through AcessoBanco.GetAllMusicasOff into
 * listaMusicasencontradas, which the list view LV1 binds to. A search box filters that list by the
 * start of the title or artist without changing the collection, and swaps LV1.ItemsSource between
 * a query and the full list. Tapping a row reveals its button row, and previousStack keeps at most
 * one open at a time. Deleting goes through a ModalPopUp and a "Hi" message from it, then reloads
 * the list. The back button is consumed and changes the master menu's selection instead.
 */
using Repertorio.BuscaMusica;
using Repertorio.ClassesBanco;
using Repertorio.Repe;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Repertorio.MusicaOf
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : ContentPage
	{
        /// <summary>
        /// Full set of loaded songs. Filtering never edits it, and StartQuery replaces the instance
        /// on each load.
        /// </summary>
        public ObservableCollection<TBMusicas> listaMusicasencontradas = new ObservableCollection<TBMusicas>();
        /// <summary>
        /// Starts as an empty StackLayout that belongs to no row, so hiding it on the first tap has
        /// no visible effect.
        /// </summary>
        private StackLayout previousStack = new StackLayout();
        public MainPage()
        {
            InitializeComponent();

            // Any other platform keeps the ad unit set in XAML.
            if (Device.RuntimePlatform == "Android")
            {
                adMobView.AdUnitId = AdMobView.musicaOffLineAndroid;
            }
            else if (Device.RuntimePlatform == "iOS")
            {
                 adMobView.AdUnitId = AdMobView.admobIOS;
            }

            // PegarMusicas already assigns ItemsSource through EndQuery, so this assignment sets
            // the same collection again.
            LV1.ItemsSource = PegarMusicas();
        }
        private void StartQuery()
        {
            espera.IsRunning = true;
            espera.IsVisible = true;
            lblNaoEncontrou.IsVisible = false;
            framNaoEncontrou.IsVisible = false;
            LV1.IsVisible = true;
            // A fresh collection on every load keeps a reload after a delete from appending
            // duplicates to the old items.
            listaMusicasencontradas = new ObservableCollection<TBMusicas>();
            LV1.ItemsSource = listaMusicasencontradas;

        }
        ObservableCollection<TBMusicas> PegarMusicas()
        {
            StartQuery();

            var banco = new AcessoBanco();
           
            var musicas = banco.GetAllMusicasOff();
            // With no saved songs the list is hidden and the message frame is shown instead;
            // EndQuery leaves that state alone.
            if (musicas.Count>0) {
                foreach (var musica in musicas)
                {
                    listaMusicasencontradas.Add(musica);
                }
                    }
                    else
                    {
                LV1.IsVisible = false;
                lblNaoEncontrou.Text = "Você não baixou nenhuma música ainda.";
                framNaoEncontrou.IsVisible = true;     
                lblNaoEncontrou.IsVisible = true;
                    }

            EndQuery();
            return listaMusicasencontradas;
        }
        private void EndQuery()
        {

            espera.IsRunning = false;
            espera.IsVisible = false;

            // LV1 is made visible only when there are items, so the hidden state from the empty
            // case stays.
            LV1.ItemsSource = listaMusicasencontradas;
            if (listaMusicasencontradas.Count > 0)
            {
                LV1.IsVisible = true;
        
            }
        }
        async void ViewCell_Tapped(object sender, EventArgs e)
        {       
            // The button row is looked up by its template name inside the tapped cell.
            StackLayout stack = ((ViewCell)sender).FindByName("stackButtons") as StackLayout;
            // A visible row is closed; a hidden one is faded in.
            if(stack.IsVisible) {
                stack.Opacity = 0;
                stack.IsVisible = false;
            } else {
                stack.IsVisible = true;
                stack.Opacity = 0;
               // The fade is awaited, so the scroll and the closing of the old row happen after
               // the new row is fully shown.
               await stack.FadeTo(1,500);
                LV1.ScrollTo(((ViewCell)sender).BindingContext, ScrollToPosition.Start, true);
                // Closes the row opened before, so only one stays open. Tapping the open row again
                // goes through the first branch instead.
                if (!previousStack.Equals(stack)) {
                    previousStack.Opacity = 0;
                    previousStack.IsVisible = false;
                    previousStack = stack;
                }
            }
            ((ViewCell)sender).ForceUpdateSize();
        }

        // Busca
        async void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
        {
            // Same result as BtnHide_Clicked, but btnQueryAll is faded to 1 before it is made
            // visible.
            await SearchBox.FadeTo(0, 500);
            await btnQueryAll.FadeTo(1, 200);
            btnQueryAll.IsVisible = true;
            SearchBox.IsVisible = false;
        }
        void TxtTrecho_TextChanged(object sender, TextChangedEventArgs e)
        {
            framNaoEncontrou.IsVisible = false;
            lblNaoEncontrou.IsVisible = false;
            // An empty search box restores the full list.
            if (string.IsNullOrEmpty(txtTrecho.Text))
            {
                imageClear.IsVisible = false;
                LV1.ItemsSource = listaMusicasencontradas;
                if (listaMusicasencontradas.Count == 0)
                {
                   framNaoEncontrou.IsVisible = true;
                   lblNaoEncontrou.Text = "Você não possui nenhuma música com esse nome.";
                    lblNaoEncontrou.IsVisible = true;
                }
                else
                {
                    LV1.IsVisible = true;
                }

            }
            else
            {
                imageClear.IsVisible = true;
                // Prefix match that ignores case on either title or artist, sorted by artist. For
                // example, "ro" matches the title "Roda Viva" and any artist starting with "Ro".
                // The query is deferred, so Count() runs it once and the list view runs it again.
                var query = from c in listaMusicasencontradas.AsEnumerable()
                            where (c.Musica.ToUpper().StartsWith(txtTrecho.Text.ToUpper())|| c.Artista.ToUpper().StartsWith(txtTrecho.Text.ToUpper()))
                            orderby c.Artista ascending
                            select c;
                if (query.Count() > 0)
                {

                    LV1.ItemsSource = query;
                    LV1.IsVisible = true;
                }
                else
                {
                    // With no match the full list is put back as the source but kept hidden behind
                    // the message.
                    LV1.ItemsSource = listaMusicasencontradas;
                    LV1.IsVisible = false;
                    lblNaoEncontrou.Text = "Você não possui nenhuma música com esse nome.";
                    lblNaoEncontrou.IsVisible = true;
                    framNaoEncontrou.IsVisible = true;
                }

            }
        }
        void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Clearing the text raises TxtTrecho_TextChanged, which restores the full list.
            txtTrecho.Text = string.Empty;
            imageClear.IsVisible = false;
        }
        async void BtnHide_Clicked(object sender, EventArgs e)
        {
            await SearchBox.FadeTo(0, 500);
            SearchBox.IsVisible = false;
            btnQueryAll.IsVisible = true;
            await btnQueryAll.FadeTo(1, 200);

        }
        async void BtnQueryAll_Clicked(object sender, EventArgs e)
        {

            await btnQueryAll.FadeTo(0, 500);
            btnQueryAll.IsVisible = false;
            SearchBox.IsVisible = true;
            await SearchBox.FadeTo(1, 200);

        }
        // Botões
        async void BtnApagar_Clicked(object sender, EventArgs e)
        {
            var answer = await DisplayAlert("Apagar!", "Deseja apagar essa música?", "Sim", "Não");
            if (answer)
            {
                var button = (Button)sender;
                TBMusicas musica = (TBMusicas)button.CommandParameter;


                // The popup gets its caption and the chosen song.
                var ModalPopUpPage = new ModalPopUp("Apagando Música...",musica,3);
                await PopupNavigation.Instance.PushAsync(ModalPopUpPage);
                // Subscribes after the popup is pushed. The bool sent with "Hi" is treated as
                // whether the song was deleted.
                MessagingCenter.Subscribe<ModalPopUp, bool>(
                   this, "Hi", async (sender2, apagou) => {
                       // Unsubscribing first makes the handler run once per deletion, so repeated
                       // deletes do not stack handlers.
                       MessagingCenter.Unsubscribe<ModalPopUp, bool>(this, "Hi");
                       if (apagou)
                       {
                           // Reloads from the database, which rebuilds listaMusicasencontradas.
                           LV1.ItemsSource = PegarMusicas();
                        if (listaMusicasencontradas.Count == 0)
                            {
                               framNaoEncontrou.IsVisible = true;
                               lblNaoEncontrou.Text = "Você não possui nenhuma música.";
                                lblNaoEncontrou.IsVisible = true;
                                LV1.IsVisible = false;
                            }
                       }
                       // Popups are closed whatever the result was.
                       await PopupNavigation.Instance.PopAllAsync(); // Close all the modal popup dialogs

                   });




            }
        }
        async void BtnVer_Clicked(object sender, EventArgs e)
        {
            var button = (Button)sender;
            // Disabled while navigating, so a double tap cannot push two pages. It is re-enabled
            // after the push finishes or throws.
            button.IsEnabled = false;
            TBMusicas musica = (TBMusicas)button.CommandParameter;
            if (musica != null)
            {
                try
                {
                    await Navigation.PushAsync(new TabMusica(musica));
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
                button.IsEnabled = true;

            }
            // Also re-enables the button when no song was bound to it.
            button.IsEnabled = true;
        }
        async void BtnAdicionar_Clicked(object sender, EventArgs e)
        {
            var button = (Button)sender;
            button.IsEnabled = false;
            TBMusicas musica =  (TBMusicas)button.CommandParameter;
            if (musica != null)
            {
                try
                {
                    // Opens the choice of repertoire as a modal page for the chosen song.
                    await Navigation.PushModalAsync(new RepertorioEscolher(musica));
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
                button.IsEnabled = true;

            }
            button.IsEnabled = true;
  
        }
    
        private void ViewCell_Appearing(object sender, EventArgs e)
        {
            try
            {
                ((ViewCell)sender).ForceUpdateSize();

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            }

        #region Back
        protected override bool OnBackButtonPressed()
        {
            // Expects the app's main page to be a MasterDPage with a MasterMenu as its master.
            var mainPage = Xamarin.Forms.Application.Current.MainPage as MasterDPage;
            var masterPage = mainPage.Master as MasterMenu;
            

                   // Setting the menu list's selection to 0 drives navigation from the menu
                   // instead of popping this page.
                   masterPage.LV1.SelectedItem = 0;

            // Returning true consumes the back press, so the platform does not go back on its own.
            return true;
            

        }
        #endregion
    }
}
