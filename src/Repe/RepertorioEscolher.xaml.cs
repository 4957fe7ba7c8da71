/*
 * Lets the user add a given song to one of their repertoires, or create a new repertoire. The
 * constructor picks the ad unit for the platform and loads every repertoire from the local
 * database into the bound list, or shows an empty-state prompt when there are none. Tapping a row
 * asks for confirmation and then pushes a popup that adds the song. Creating a repertoire pushes a
 * popup and waits for its "Hi" message, which reloads the list and closes the popups.
 */
using Repertorio.BuscaMusica;
using Repertorio.ClassesBanco;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Repertorio.Repe
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RepertorioEscolher : ContentPage
    {
        TBMusicas musica;
        ClassesAPI.MusicasAPI.LetrasBR.Doc musicaa;
        public ObservableCollection<TBRepertorio> listaRepertorios = new ObservableCollection<TBRepertorio>();
        public RepertorioEscolher(TBMusicas musica2)
        {
            InitializeComponent();
            // Only Android and iOS get an ad unit here; any other platform keeps whatever the view
            // already has.
            switch (Device.RuntimePlatform)
            {
                case "Android":
                    adMobView.AdUnitId = AdMobView.repertorioEscolherAndroid;
                    break;
                case "iOS":
                    adMobView.AdUnitId = AdMobView.admobIOS;
                    break;
            }
            musica = musica2;
            PegarRepertorio();
        }

        void StartQuery()
        {
            espera.IsRunning = true;
            espera.IsVisible = true;
            lblNaoEncontrou.IsVisible = false;
            framNaoEncontrou.IsVisible = false;
            LV1.IsVisible = true;
            // A new collection is made on each load, so reloading after a creation replaces the
            // rows instead of appending duplicates to the old list.
            listaRepertorios = new ObservableCollection<TBRepertorio>();
            LV1.ItemsSource = listaRepertorios;
        }
        void EndQuery()
        {
            espera.IsRunning = false;
            espera.IsVisible = false;
            LV1.ItemsSource = listaRepertorios;
        }
        private ObservableCollection<TBRepertorio> PegarRepertorio()
        {
            StartQuery();
            AcessoBanco acessoBanco = new AcessoBanco();
            List<TBRepertorio> todosRepertorios = acessoBanco.GetAllRepertorios();
            // With no repertoires, the list is hidden and the label and frame point the user to
            // the creation field below.
            if (todosRepertorios.Count > 0)
            {
                foreach (TBRepertorio t in todosRepertorios)
                {
                    listaRepertorios.Add(t);
                }
            }
            else
            {
                LV1.IsVisible = false;
                lblNaoEncontrou.Text = "Você não possui nenhum repertório. Crie um, preenchendo o campo abaixo.";
                lblNaoEncontrou.IsVisible = true;
                framNaoEncontrou.IsVisible = true;
            }
            EndQuery();
            return listaRepertorios;
        }
        async void ViewCell_Tapped(object sender, EventArgs e)
        {
            // The frame is found by name inside the tapped cell's template and stays purple while
            // the dialog is open; both answers set it back to white.
            Frame frameRep = (Frame)((ViewCell)sender).FindByName("frameRepertorio");
            TBRepertorio repertorio = (TBRepertorio)((ViewCell)sender).BindingContext;
            frameRep.BackgroundColor = Color.MediumPurple;
            var answer = await DisplayAlert("Incluir", $"Deseja incluir a música '{musica.Musica}' no repertório '{repertorio.Nome}'?", "Sim", "Não");
            if (answer)
            {
                // The popup gets the repertoire and the song and does the addition itself. The
                // colour reset below runs once the push completes, not when the popup closes.
                ModalPopUp modalPopUp = new ModalPopUp("Adicionando a música...", repertorio, musica, 5);
                await PopupNavigation.Instance.PushAsync(modalPopUp);
                frameRep.BackgroundColor = Color.White;
            }
            else
            {
                frameRep.BackgroundColor = Color.White;
            }
        }

        private void ViewCell_Appearing(object sender, EventArgs e)
        {
            // Forcing a resize when the cell appears makes it re-measure its content; a failure is
            // only written to the console.
            try
            {
                ((ViewCell)sender).ForceUpdateSize();
            }
            catch (Exception x)
            {
                Console.WriteLine(x.Message);
            }

        }

        async void BtnNovoRepertorio_Clicked(object sender, EventArgs e)
        {
            // Resets the red placeholder left by an earlier empty attempt.
            txtRepNovo.PlaceholderColor = Color.LightGray;
            // A null or empty name shakes the field and shows a red hint instead of creating
            // anything.
            if (string.IsNullOrEmpty(txtRepNovo.Text))
            {
                RepAnimations.ShakeAnimation(txtRepNovo);
                txtRepNovo.Placeholder = "Digite o nome do repertório";
                txtRepNovo.PlaceholderColor = Color.Red;
                return;
            }
            // Subscribed only for this one creation; CriacaoConcluida unsubscribes on the first "Hi"
            // message, so later messages from other popups don't reload this page.
            MessagingCenter.Subscribe<ModalPopUp, bool>(this, "Hi", CriacaoConcluida);
         
            // The creation date is the device's local time.
            TBRepertorio t = new TBRepertorio
            {
                DataCriacao = DateTime.Now,
                Nome = txtRepNovo.Text,
            };
            ModalPopUp modalPopUp = new ModalPopUp("Criando o repertório...", t, 2);
            await PopupNavigation.Instance.PushAsync(modalPopUp);
        }
        async void CriacaoConcluida(ModalPopUp sender2, bool inseriu)
        {
            // Unsubscribes before anything else, so only the first message is handled.
            MessagingCenter.Unsubscribe<ModalPopUp, bool>(this, "Hi");
            // If nothing was inserted, no toast is shown, but the list is still reloaded.
            if (inseriu)
                DependencyService.Get<IToast>().Show("Repertório criado!");
            PegarRepertorio();
            // Closes every popup on the stack, including the creation popup.
            await PopupNavigation.Instance.PopAllAsync(true);
        }
    }
}
