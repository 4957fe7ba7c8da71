/*
 * Page for importing a repertoire from a pasted code. The constructor picks the ad unit by
 * platform, and appearing shakes the add button. The add button and the ImportBox panel swap
 * places by fading one out and the other in. Importing checks that the editor isn't empty, then
 * opens a ModalPopUp in ValueEditor mode with the editor's text. The back button is intercepted
 * and resets the master menu selection instead.
 */
using Repertorio.BuscaMusica;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Repertorio.Repe
{
    public partial class RepertorioImportar : ContentPage
    {

        public RepertorioImportar()
        {
            InitializeComponent();


            // Platforms other than Android and iOS leave AdUnitId unchanged.
            if (Device.RuntimePlatform == "Android")
            {
                adMobView.AdUnitId = AdMobView.repertorioImportarAndroid;
            }
            else if (Device.RuntimePlatform == "iOS")
            {
                adMobView.AdUnitId = AdMobView.admobIOS;
            }
        }

        protected override void OnAppearing()
        { 

            RepAnimations.ShakeAnimationLong(btnAdicionarMusica);
            RepAnimations.ShakeAnimationLong(btnAdicionarMusica);
            RepAnimations.ShakeAnimationLong(btnAdicionarMusica);
            RepAnimations.ShakeAnimationLong(btnAdicionarMusica);

            base.OnAppearing();
        }

        private async void BtnAdicionarMusica_Clicked(object sender, EventArgs e)
        {
            // Each fade is awaited before IsVisible changes, so the element vanishes only after
            // its fade ends and the next element fades in only after that.
            await btnAdicionarMusica.FadeTo(0, 500);
            btnAdicionarMusica.IsVisible = false;

            await ImportBox.FadeTo(1, 200);
            ImportBox.IsVisible = true;
        }

        private async void BtnEsconderStackImportBox_Clicked(object sender, EventArgs e)
        {
            // Closing with this button and swiping run the same reverse sequence, so they leave
            // the page in the same state.
            await ImportBox.FadeTo(0, 500);
            ImportBox.IsVisible = false;

            await btnAdicionarMusica.FadeTo(1, 200);
            btnAdicionarMusica.IsVisible = true;
        }

        private async void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
        {
            await ImportBox.FadeTo(0, 500);
            ImportBox.IsVisible = false;

            await btnAdicionarMusica.FadeTo(1, 200);
            btnAdicionarMusica.IsVisible = true;
        }

        private async void BtnImportar_Clicked(object sender, EventArgs e)
        {
            // Resetting to white on each press clears the red left by an earlier empty attempt.
            editorHash.PlaceholderColor = Color.White;
            if (string.IsNullOrEmpty(editorHash.Text) == true)
            {
                RepAnimations.ShakeAnimation(editorHash);
                editorHash.Placeholder = "Cole aqui o código do Repertório!";
                editorHash.PlaceholderColor = Color.Red;
                return;
            }
            // The popup receives the raw editor text, with the enum value cast to int as the type
            // argument.
            ModalPopUp MPU = new ModalPopUp("Importando Repertório...", editorHash.Text, (int)ModalPopUp.modalTipo.ValueEditor);

            await PopupNavigation.Instance.PushAsync(MPU);
        }

        private async void BtnPaste_Clicked(object sender, EventArgs e)
        {
            // Without clipboard text, the editor keeps its contents and only shakes.
            if (Clipboard.HasText == true)
            {
                editorHash.Text = await Clipboard.GetTextAsync();
            }
            else
            {
                RepAnimations.ShakeAnimation(editorHash);
            } 
        }

        /// <summary>
        /// Returning true consumes the back press, so the page stays. Instead, the master menu's
        /// LV1 selection is set to 0.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            ((MasterMenu)((MasterDPage)Application.Current.MainPage).Master).LV1.SelectedItem = 0;
            return true;
        }
    }
}
