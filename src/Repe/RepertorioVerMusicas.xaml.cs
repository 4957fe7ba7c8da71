/*
 * Shows the songs of one repertoire in a list whose rows can be dragged into a new order, filtered
 * by a text prefix, opened or removed. Loading goes through PegarMusicas, which calls StartQuery
 * to bind a fresh collection, fills it from AcessoBanco and calls EndQuery to finish. A move
 * inside that collection saves the new order and reloads the list. Deleting runs in a ModalPopUp,
 * and the page waits for its "Hi" message to learn whether the removal worked. Dragging is on only
 * while the whole collection is shown, and off while a filtered result is.
 */
using Repertorio.BuscaMusica;
using Repertorio.ClassesBanco;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Repertorio.Repe
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RepertorioVerMusicas : ContentPage
    {
        /// <summary>
        /// The repertoire whose songs are shown, kept for each reload.
        /// </summary>
        TBRepertorio repertorio;

        /// <summary>
        /// Replaced by a new instance on every load, so any code holding the old instance no longer
        /// sees the list on screen.
        /// </summary>
        public ObservableCollection<TBMusicasRepOrdem> listaMusicasRepertorio = new ObservableCollection<TBMusicasRepOrdem>();
        /// <summary>
        /// The button row that is open now. It starts as a detached layout, so the first tap hides
        /// nothing that is on screen.
        /// </summary>
        StackLayout previousStack = new StackLayout();

        #region Ctor

        public RepertorioVerMusicas(TBRepertorio repertorio)
        {
            InitializeComponent();
            Title = repertorio.Nome;
             
            // Picks the ad unit by platform. On any other platform the ad view keeps the unit set
            // in XAML.
            if (Device.RuntimePlatform == "Android")
            {
                adMobView.AdUnitId = AdMobView.repertorioVerMusicasAndroid;
            }
            else if (Device.RuntimePlatform == "iOS")
            {
                adMobView.AdUnitId = AdMobView.admobIOS;
            }
            this.repertorio = repertorio;
            PegarMusicas();
        }

        /// <summary>
        /// Método que inicia.
        /// </summary>
        private void StartQuery()
        {
            espera.IsRunning = true;
            espera.IsVisible = true;
            lblNaoEncontrou.IsVisible = false;
            framNaoEncontrou.IsVisible = false;

            LV1.IsVisible = true;
            
            // A new collection is made on each load and only it gets the handler. Moves in a
            // collection that was replaced raise nothing here.
            listaMusicasRepertorio = new ObservableCollection<TBMusicasRepOrdem>();
            LV1.ItemsSource = listaMusicasRepertorio;
            listaMusicasRepertorio.CollectionChanged += ListaMusicasRepertorio_CollectionChanged;
        }

        /// <summary>
        /// A drag moves a row in the bound collection: the new order is saved as Ordem 1..n and the
        /// list is read again to show it.
        /// </summary>
        private void ListaMusicasRepertorio_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Filling the list raises Add events, one per song. Only a drag's Move saves, so
            // loading never writes back to the database.
            if (e.Action != NotifyCollectionChangedAction.Move)
            {
                return;
            }

            // The sender is the bound collection already in its new order, so that order is what
            // gets saved.
            new AcessoBanco().UpdateOrdemMusicasRepertorio((ObservableCollection<TBMusicasRepOrdem>)sender);
            // Reloading rebuilds the list from the database, so the screen shows the order that
            // was stored.
            PegarMusicas();
        }

        private ObservableCollection<TBMusicasRepOrdem> PegarMusicas()
        {
            StartQuery();

            AcessoBanco acesso = new AcessoBanco();
            List<TBMusicasRepOrdem> lista = acesso.listaMusicasRepertorio(repertorio);
            // With no songs the list is hidden and the empty message shown instead. EndQuery still
            // runs, so the spinner stops in both cases.
            if (lista.Count > 0)
            {
                // Preenche a lista.
                try
                {
                    foreach (var m in lista)
                    {
                        listaMusicasRepertorio.Add(m);
                    }
                }
                catch (Exception ex)
                {
                    // A failure while adding is only logged. The songs added before it stay in the
                    // list.
                    System.Console.WriteLine(ex.Message);
                }
            }
            else
            {
                LV1.IsVisible = false;
                lblNaoEncontrou.Text = "Você não possui nenhuma música.";
                lblNaoEncontrou.IsVisible = true;
                framNaoEncontrou.IsVisible = true;
            }

            EndQuery();
            return listaMusicasRepertorio;
        }

        /// <summary>
        /// Método que conclui a operação de pesquisa da lista de músicas.
        /// </summary>
        private void EndQuery()
        {
            // Desativando animação.
            espera.IsRunning = false;
            espera.IsVisible = false;
            // Binds the same collection StartQuery already bound, so the list shows the filled
            // collection.
            LV1.ItemsSource = listaMusicasRepertorio;
        }

        #endregion Ctor

        #region Events

        private async void ViewCell_Tapped(object sender, EventArgs e)
        {
            // Each row has its own button stack, found by name inside the tapped cell.
            StackLayout stack = (StackLayout)((ViewCell)sender).FindByName("stackButtons");
            if (stack.IsVisible)
            {
                stack.Opacity = 0;
                stack.IsVisible = false;
            }
            else
            {
                stack.IsVisible = true;
                stack.Opacity = 0;
                // The fade runs before the scroll, so the row is scrolled into view with its
                // buttons already visible.
                await stack.FadeTo(1, 500);
                LV1.ScrollTo(((ViewCell)sender).BindingContext, ScrollToPosition.MakeVisible, true);

                // Keeps at most one row open: the row open before is closed when a different one
                // opens.
                if (previousStack != stack)
                {
                    previousStack.Opacity = 0;
                    previousStack.IsVisible = false;
                    previousStack = stack;
                }
            }

            ((ViewCell)sender).ForceUpdateSize();
        }

        private async void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
        {
            await SearchBox.FadeTo(0, 500);
            btnQueryAll.IsVisible = true;
            await btnQueryAll.FadeTo(1, 200);

            SearchBox.IsVisible = false;
        }
        private void TxtTrecho_TextChanged(object sender, TextChangedEventArgs e)
        {
            framNaoEncontrou.IsVisible = false;
            lblNaoEncontrou.IsVisible = false;
            if (string.IsNullOrEmpty(txtTrecho.Text))
            {
                // An empty search shows the whole bound collection again, so dragging can be
                // turned back on.
                LV1.Isdragable = true;

                imageClear.IsVisible = false;

                LV1.ItemsSource = listaMusicasRepertorio; // Reseta para o original
                if (listaMusicasRepertorio.Count == 0)
                {
                    framNaoEncontrou.IsVisible = true;
                    lblNaoEncontrou.Text = "Você não possui nenhuma música.";
                    lblNaoEncontrou.IsVisible = true;
                    return;
                }
                else
                {
                    LV1.IsVisible = true;
                }
            }
            else
            {
                imageClear.IsVisible = true;
                // Case-insensitive prefix match on title or artist, sorted by artist. For "ro",
                // "Rosa" or the artist "Roberto" match, but "Aroeira" does not.
                var query = listaMusicasRepertorio.AsEnumerable().Where(c => c.Musica.ToUpper().StartsWith(txtTrecho.Text.ToUpper()) || c.Artista.ToUpper().StartsWith(txtTrecho.Text.ToUpper())).OrderBy(t => t.Artista);
                if (query.Count() > 0)
                {
                    LV1.ItemsSource = query;
                    LV1.IsVisible = true;
                    // The result is a sorted query, not the observed collection, so dragging stays
                    // off while it is shown.
                    LV1.Isdragable = false;
                }
                else
                {
                    // With no match the full collection is bound again but hidden, and the message
                    // for no match is shown.
                    LV1.ItemsSource = listaMusicasRepertorio;
                    LV1.IsVisible = false;

                    lblNaoEncontrou.Text = "Você não possui nenhuma música com esse nome.";
                    lblNaoEncontrou.IsVisible = true;
                    framNaoEncontrou.IsVisible = true;

                    LV1.Isdragable = true;
                }

            }
        }
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Clearing the text raises TextChanged, which brings the full list back.
            txtTrecho.Text = string.Empty;
            imageClear.IsVisible = false;
        }

        private async void BtnHide_Clicked(object sender, EventArgs e)
        {
            await SearchBox.FadeTo(0, 500);
            SearchBox.IsVisible = false;
            btnQueryAll.IsVisible = true;
            await btnQueryAll.FadeTo(1, 200);
        }

        private async void BtnQueryAll_Clicked(object sender, EventArgs e)
        {
            await btnQueryAll.FadeTo(0, 500);
            btnQueryAll.IsVisible = false;
            SearchBox.IsVisible = true;
            await SearchBox.FadeTo(1, 200);
        }

        private async void BtnVer_Clicked(object sender, EventArgs e)
        {
            Button btn = (Button)sender; // Desabilitando o botão por enquanto.
            // The button is turned off while the popup opens, so repeated taps don't open it
            // twice.
            btn.IsEnabled = false;

            // Each button carries its row's song as CommandParameter.
            TBMusicasRepOrdem s = (TBMusicasRepOrdem)btn.CommandParameter;
            if (s != null)
            {
                // Acessar lista
                try
                {
                    ModalPopUp modal = new ModalPopUp("Carregando Música...", s, 8);
                    await PopupNavigation.Instance.PushAsync(modal);
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine(ex.Message);
                }

                btn.IsEnabled = true;
            }
            btn.IsEnabled = true;
        }

        private async void BtnApagar_Clicked(object sender, EventArgs e)
        {
            var answer = await DisplayAlert("Apagar Música?", "Você deseja retirar essa música do repertório?", "Sim", "Não");
            if (answer)
            {
                TBMusicasRepOrdem s = (TBMusicasRepOrdem)((Button)sender).CommandParameter;

                // The popup gets the bound collection together with the song to remove.
                ModalPopUp modal = new ModalPopUp("Apagando Música...", listaMusicasRepertorio, s, 7);
                await PopupNavigation.Instance.PushAsync(modal); // Abrir ModalPopUp que ficará carregando.


                // The popup reports the result with a "Hi" message and a bool that tells whether
                // the song was removed.
                MessagingCenter.Subscribe(this, "Hi", async (ModalPopUp remetente, bool apagou) =>
                {
                    // Unsubscribing first means only one reply is handled for each delete.
                    MessagingCenter.Unsubscribe<ModalPopUp, bool>(this, "Hi"); // Parar de escutar

                    if (apagou)
                    {
                        // On success the list is read again from the database, so the removed song
                        // no longer shows.
                        PegarMusicas();
                        DependencyService.Get<IToast>().Show("Música Apagada!");

                    }
                    else
                    {
                        DependencyService.Get<IToast>().Show("Tente novamente!");
                    }
                    

                    // Closes every open popup, including the loading popup, whatever the result.
                    await PopupNavigation.Instance.PopAllAsync();
                });
            }
        }

        private void DraggableViewCell_Appearing(object sender, EventArgs e)
        {
            // Makes the cell measure itself when it appears. Any exception from this is only
            // logged.
            try
            {
                ((DraggableViewCell)sender).ForceUpdateSize();
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
        }

        #endregion Events
    }
}
