/*
 * Lets the user paste a song code and import it. The constructor picks the ad unit for the running
 * platform. The click and swipe handlers switch between the add button and the import box with
 * fade animations. Importing opens a popup modal with the pasted text. The back button selects the
 * first menu entry instead of leaving the page.
 */
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Repertorio.MusicaImp
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : ContentPage
    {
        public MainPage()
        {
            InitializeComponent();

            // Plain string comparison against the platform name; on any other platform AdUnitId
            // stays unset.
            if (Device.RuntimePlatform == "Android")
            {
                adMobView.AdUnitId = AdMobView.importarMusicaAndroid;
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
            // Awaiting the fade before hiding lets the animation play out; setting IsVisible first
            // would make the button vanish instantly.
            await btnAdicionarMusica.FadeTo(0, 500);
            btnAdicionarMusica.IsVisible = false;

            await ImportBox.FadeTo(1, 200);
            ImportBox.IsVisible = true;
        }

        private async void BtnEsconderStackImportBox_Clicked(object sender, EventArgs e)
        {
            await ImportBox.FadeTo(0, 500);
            ImportBox.IsVisible = false;

            await btnAdicionarMusica.FadeTo(1, 200);
            btnAdicionarMusica.IsVisible = true;
        }

        /// <summary>
        /// Does the same as the hide button, so a swipe dismisses the import box.
        /// </summary>
        private async void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
        {
            await ImportBox.FadeTo(0, 500);
            ImportBox.IsVisible = false;

            await btnAdicionarMusica.FadeTo(1, 200);
            btnAdicionarMusica.IsVisible = true;
        }

        private async void BtnImportar_Clicked(object sender, EventArgs e)
        {
            // Resets the colour on every press so a red warning from an earlier empty attempt is
            // cleared.
            editorHash.PlaceholderColor = Color.White;

            // Empty or null text shakes the editor and shows a red prompt, with no popup.
            if (string.IsNullOrEmpty(editorHash.Text))
            {
                RepAnimations.ShakeAnimation(editorHash);
                editorHash.Placeholder = "Cole aqui o código da música!";
                editorHash.PlaceholderColor = Color.Red;
            }
            else
            {
                Repertorio.BuscaMusica.ModalPopUp modalImport = new Repertorio.BuscaMusica.ModalPopUp("Importando Música...", editorHash.Text, 14);

                await PopupNavigation.Instance.PushAsync(modalImport, true);
            }
        }

        private async void BtnPaste_Clicked(object sender, EventArgs e)
        {
            // With no clipboard text the editor keeps its contents and only shakes.
            if (Clipboard.HasText)
            {
                editorHash.Text = await Clipboard.GetTextAsync();
            }
            else
            {
                RepAnimations.ShakeAnimation(editorHash);
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // These casts throw InvalidCastException unless the main page is a MasterDPage whose
            // Master is a MasterMenu.
            MasterMenu contentPage = (MasterMenu)((MasterDPage)Application.Current.MainPage).Master;

            contentPage.LV1.SelectedItem = 0;

            // Returning true consumes the back press, so the page is not popped.
            return true;
        }
    }
}
