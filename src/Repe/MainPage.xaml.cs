/*
 * Lists the user's repertoires from the local database and lets the user filter them by name
 * prefix, create, delete, open, share or prepare one. Loading goes through PegarRepertorio, which
 * wraps the database read between StartQuery and EndQuery and refills listaRepertorios, the
 * collection that both the list view and the search filter read. Creation and deletion push a
 * ModalPopUp and subscribe to its "Hi" message; the handler unsubscribes itself, reloads the list
 * and closes the open popups. Tapping a cell reveals its button row and hides the row opened
 * before, which is tracked in previousStack.
 */
using System;
using Xamarin.Forms;
using Repertorio.ClassesBanco;
using System.Collections.ObjectModel;
using System.Linq;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Repertorio.BuscaMusica;

namespace Repertorio.Repe
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// StartQuery replaces this collection on every load, so code holding an older instance
        /// stops seeing new rows. The search handler also restores this collection as the
        /// unfiltered source when its text is cleared.
        /// </summary>
        public ObservableCollection<TBRepertorio> listaRepertorios = new ObservableCollection<TBRepertorio>();
        public MainPage()
        {
            InitializeComponent();
            // Only Android and iOS get an ad unit id here; on any other platform the property is
            // not set by this code.
            if (Device.RuntimePlatform == "Android")
            {
                adMobView.AdUnitId = AdMobView.repertorioVerAndroid;
            }
            else if (Device.RuntimePlatform == "iOS")
            {
                adMobView.AdUnitId = AdMobView.admobIOS;
            }

            // The list is loaded in the constructor, so the first display already has data. Later
            // loads happen only after creating or deleting a repertoire.
            PegarRepertorio();
        }

        protected override void OnAppearing()
        {
            RepAnimations.ShakeAnimationLong(stackBigButtons);
            RepAnimations.ShakeAnimationLong(stackBigButtons);
            RepAnimations.ShakeAnimationLong(stackBigButtons);
            RepAnimations.ShakeAnimationLong(stackBigButtons);
            base.OnAppearing();
        }

        void StartQuery()
        {
            espera.IsRunning = true;
            espera.IsVisible = true;
            lblNaoEncontrou.IsVisible = false;
            framNaoEncontrou.IsVisible = false;
            LV1.IsVisible = true;

            // A fresh collection is bound before loading, so a reload drops the previous rows
            // instead of appending duplicates to them.
            listaRepertorios = new ObservableCollection<TBRepertorio>();
            LV1.ItemsSource = listaRepertorios;
        }
        void EndQuery()
        {
            espera.IsRunning = false;
            espera.IsVisible = false;
            LV1.ItemsSource = listaRepertorios;
        }

        /// <summary>
        /// This starts as an empty layout that is not in the page, so the first tap can compare
        /// against it and hide it without a null check.
        /// </summary>
        StackLayout previousStack = new StackLayout();
        private async void ViewCell_Tapped(object sender, EventArgs e)
        {            
            var stack = (StackLayout)((ViewCell)sender).FindByName("stackButtons");
            // A visible row is hidden at once with no animation; only opening is animated.
            if (stack.IsVisible)
            {
                stack.Opacity = 0;
                stack.IsVisible = false;

            }
            else
            {
                stack.IsVisible = true;
                stack.Opacity = 0;
                await stack.FadeTo(1, 500);
                // The scroll runs only after the fade finishes, and it brings the tapped item to
                // the top so its buttons are in view.
                LV1.ScrollTo(((ViewCell)sender).BindingContext, ScrollToPosition.Start, true);
                // Tapping the same cell again takes the hide branch above, so this only hides a
                // row that belongs to a different cell.
                if (previousStack != stack)
                {
                    previousStack.Opacity = 0;
                    previousStack.IsVisible = false;
                    previousStack = stack;
                }
            }
            ((ViewCell)sender).ForceUpdateSize();            
        }
        /// <summary>
        /// This returns the field itself, so callers that assign the result to ItemsSource bind the
        /// same collection that EndQuery binds.
        /// </summary>
        private ObservableCollection<TBRepertorio> PegarRepertorio()
        {   
            StartQuery();
            var AcessoBanco = new AcessoBanco();
            var list = AcessoBanco.GetAllRepertorios();

            // With no rows the list is hidden and the empty message is shown. StartQuery made the
            // list visible again, so this state has to be reapplied after every load.
            if (list.Count> 0)
            {
                foreach (var repertorio in list)
                {
                    listaRepertorios.Add(repertorio);

                }
            }
            else
            {
                LV1.IsVisible = false;
                lblNaoEncontrou.Text = "Você não possui nenhum repertório, adicione clicando no botão amarelo ou importe um clicando no menu lateral.";
                lblNaoEncontrou.IsVisible = true;
                framNaoEncontrou.IsVisible = true;
            }
            EndQuery();
            return listaRepertorios;
            
            
        }
        private void BtnBuscarrepertorio_Clicked(object sender, EventArgs e)
        {
            // The fade is not awaited, so the next line hides the stack without waiting for the
            // animation to finish.
            stackBigButtons.FadeTo(0, 500);
            stackBigButtons.IsVisible = false;
            stackAdicionar.IsVisible = false;
            stackProcurar.IsVisible = true;
            stackProcurar.FadeTo(1, 200);
        }

        private void BtnAdicionarRepertorio_Clicked(object sender, EventArgs e)
        {

            stackBigButtons.FadeTo(0, 500);
            stackBigButtons.IsVisible = false;
            stackAdicionar.IsVisible = true;
            stackProcurar.IsVisible = false;
            stackAdicionar.FadeTo(1, 200);
        }

        private void BtnEsconderStackRepe_Clicked(object sender, EventArgs e)
        {
            stackAdicionar.FadeTo(0, 500);
            stackProcurar.FadeTo(0, 500); 
            stackAdicionar.IsVisible = false;
            stackProcurar.IsVisible = false;
            stackBigButtons.IsVisible = true;
            stackBigButtons.FadeTo(1, 200);
        }

        /// <summary>
        /// A swipe restores the big buttons exactly as the hide button does.
        /// </summary>
        private void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
        {
            stackAdicionar.FadeTo(0, 500);
            stackProcurar.FadeTo(0, 500);            
            stackAdicionar.IsVisible = false;
            stackProcurar.IsVisible = false;
            stackBigButtons.IsVisible = true;
            stackBigButtons.FadeTo(1, 200);
            
        }

        private async void Novorepertorio()
        {            
            txtRepNovo.PlaceholderColor = Color.LightGray;

            // An empty name stops here with a shake and a red placeholder, and no popup is opened.
            if (string.IsNullOrEmpty(txtRepNovo.Text))
            {
                RepAnimations.ShakeAnimation(txtRepNovo);
                txtRepNovo.Placeholder = "Digite o nome do repertório";
                txtRepNovo.PlaceholderColor = Color.Red;                

                return;
            }

            // The subscription is made before the popup is pushed, so its reply is not missed. The
            // handler unsubscribes on the first message, so each creation handles one reply. The
            // list reloads whether or not the insert succeeded.
            MessagingCenter.Subscribe<ModalPopUp, Boolean>(this, "Hi", async (sender2, inseriu) =>
            {
                MessagingCenter.Unsubscribe<ModalPopUp, Boolean>(this, "Hi");
                if (inseriu)
                {
                    DependencyService.Get<IToast>().Show("Repertório criado!");
                }
                PegarRepertorio();
                await PopupNavigation.Instance.PopAllAsync(true);

            });
            var repertorio = new TBRepertorio();
            repertorio.DataCriacao = DateTime.Now;
            repertorio.Nome = txtRepNovo.Text;
            ModalPopUp myModalPopUp = new ModalPopUp("Criando o repertório...",repertorio,2);
            await PopupNavigation.Instance.PushAsync(myModalPopUp, true);             
        }
        private void BtnNovoRepertorio_Clicked(object sender, EventArgs e)
        {
            Novorepertorio();
        }

        private void TxtRepBusca_TextChanged(object sender, TextChangedEventArgs e)
        {
            framNaoEncontrou.IsVisible = false;
            lblNaoEncontrou.IsVisible = false;
            if (string.IsNullOrEmpty(txtRepBusca.Text))
            {
                imageClear.IsVisible = false;
                LV1.ItemsSource = listaRepertorios;
                if (listaRepertorios.Count == 0)
                {
                    framNaoEncontrou.IsVisible = true;
                    lblNaoEncontrou.Text = "Você não possui nenhum repertório.";
                    lblNaoEncontrou.IsVisible = true;
                }else
                {
                    LV1.IsVisible = true;
                }
                
            }
            else
            {                
                imageClear.IsVisible = true;
                // This is a case-insensitive prefix match sorted by creation date; for example,
                // "mis" matches "Missa de Domingo". The query is deferred, so it runs again at
                // Count() and again when the list view enumerates it.
                var list = from t in listaRepertorios.AsEnumerable()
                           where t.Nome.ToUpper().StartsWith(txtRepBusca.Text.ToUpper())
                           orderby t.DataCriacao
                           select t;
                if (list.Count() > 0)
                {
                    LV1.ItemsSource = list;
                    LV1.IsVisible = true;
                }
                else
                {
                    // With no match, the full collection is rebound but the list stays hidden
                    // behind the message.
                    LV1.ItemsSource = listaRepertorios;
                    LV1.IsVisible = false;
                    lblNaoEncontrou.Text = "Você não possui nenhum repertório com esse nome.";
                    lblNaoEncontrou.IsVisible = true;
                    framNaoEncontrou.IsVisible = true;
                }
            }
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Clearing the text raises TextChanged, and that handler restores the full list and
            // hides the clear icon.
            txtRepBusca.Text = string.Empty;
        }

        private async void BtnErase_Clicked(object sender, EventArgs e)
        {
            var answer = await DisplayAlert("Apagar!", "Deseja apagar esse repertório?", "Sim", "Não");
            if (answer)
            {
                // The button's CommandParameter carries the repertoire of its row, so the cell's
                // buttons act on that item.
                var repSelected = (sender as Button).CommandParameter as TBRepertorio;
                ModalPopUp myModalPopUp = new ModalPopUp("Apagando o Repertório!", repSelected, 6);
                await PopupNavigation.Instance.PushAsync(myModalPopUp, true);
                MessagingCenter.Subscribe<ModalPopUp, bool>(this, "Hi", async(sender2, apagou) =>
                {
                    MessagingCenter.Unsubscribe<ModalPopUp, bool>(this, "Hi");
                    // PegarRepertorio returns listaRepertorios, so ItemsSource ends up bound to
                    // the reloaded field.
                    LV1.ItemsSource = PegarRepertorio();
                    // This replaces the message PegarRepertorio sets for an empty list with the
                    // shorter one used by the search filter.
                    if (listaRepertorios.Count == 0)
                    {
                        framNaoEncontrou.IsVisible = true;
                        lblNaoEncontrou.Text = "Você não possui nenhum repertório.";
                        lblNaoEncontrou.IsVisible = true;
                        LV1.IsVisible = false;
                    }
                    await PopupNavigation.Instance.PopAllAsync(true);
                });
            }
        }

        private void BtnVerRep_Clicked(object sender, EventArgs e)
        {
            var repSelected = (sender as Button).CommandParameter as TBRepertorio;
            if (repSelected!=null)
            {
                Navigation.PushAsync(new RepertorioVerMusicas(repSelected));
            }
                       
        }

        private void ShareRep_Clicked(object sender, EventArgs e)
        {

            var repSelected = (sender as Button).CommandParameter as TBRepertorio;
            if (repSelected != null)
            {
                Navigation.PushAsync(new RepertorioShare(repSelected));
            }
            
        }

        private async void BtnVerTodas_Clicked(object sender, EventArgs e)
        {           
            var mi = ((Button)sender).CommandParameter as TBRepertorio;      
            if (mi != null)
            {
                bool incluirCifra = false;
                // Choosing "Sim, quero cifras!" returns true, which sets incluirCifra; any other
                // answer leaves it false.
                bool answer = await DisplayAlert("Cifra", "Mostrar Cifras?", "Sim, quero cifras!", "Não, só letras!");
                if (answer)
                {
                    incluirCifra = true;
                }
                ModalPopUp myModalPopUp = new ModalPopUp("Preparando o Repertório!", mi, incluirCifra, 9);
                await PopupNavigation.Instance.PushAsync(myModalPopUp, true);
            }

        }

        protected override bool OnBackButtonPressed()
        {
            // The app's main page is cast to MasterDPage and its Master to MasterMenu, so this
            // works only when the page is hosted inside that menu.
            var mypage = (MasterMenu)((MasterDPage)Application.Current.MainPage).Master;            
            mypage.LV1.SelectedItem = 0;
            // Returning true consumes the back press, so the page is not popped; setting the
            // menu's selection to 0 is the only effect.
            return true;
        }
    }
}
