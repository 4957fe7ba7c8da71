/*
 * Shows options for exporting a TBRepertorio handed to the constructor. Each of the four button
 * handlers pushes a ModalPopUp with the same message, the stored repertorio and a different
 * integer (15 to 18). The PDF handler first checks and requests storage permission.
 */
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Repertorio.BuscaMusica;
using Repertorio.ClassesBanco;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Repertorio.Repe
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RepertorioShare : ContentPage
    {
        /// <summary>
        /// Set once in the constructor and read by every button handler.
        /// </summary>
        TBRepertorio repertorio;
        public RepertorioShare(TBRepertorio repertorio2)
        {
            InitializeComponent();
            // On platforms other than Android and iOS the ad unit id is left unchanged.
            if (Device.RuntimePlatform == "Android")
            {
                adMobView.AdUnitId = AdMobView.repertorioShareAndroid;
            }
            else if (Device.RuntimePlatform == "iOS")
            {
                adMobView.AdUnitId = AdMobView.admobIOS;
            }
            repertorio = repertorio2;
        }

        private async void BtnPDF_Clicked(object sender, EventArgs e)
        {
            // Permission is only requested when the current status is not already Granted.
            PermissionStatus status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
            if (status != PermissionStatus.Granted)
            {
                if (!await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Storage))
                {
                    status = await UtilsPermission.CheckPermissions(Permission.Storage);
                }
                // The request runs even after UtilsPermission.CheckPermissions, and its result
                // replaces status, so it decides the outcome.
                var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Storage });
                status = results[Permission.Storage];
            }

            // If status ends as Unknown, neither branch runs and the button does nothing.
            if (status != PermissionStatus.Unknown && status != PermissionStatus.Granted)
            {
                await DisplayAlert("Permissão não concedida", "Você ainda não permitiu o uso da memória interna no seu celular, Impossível continuar.", "OK");
            }
            else if (status == PermissionStatus.Granted)
            {
                // Same popup as the other buttons, differing only by the integer 16.
                ModalPopUp modal = new ModalPopUp("Preparando Repertório...", repertorio, 16);
                await PopupNavigation.Instance.PushAsync(modal);
            }
        }

        private async void BtnTXT_Clicked(object sender, EventArgs e)
        {
            ModalPopUp modal = new ModalPopUp("Preparando Repertório...", repertorio, 15);
            await PopupNavigation.Instance.PushAsync(modal);
        }

        private async void BtnTexto_Clicked(object sender, EventArgs e)
        {
            ModalPopUp modal = new ModalPopUp("Preparando Repertório...", repertorio, 17);
            await PopupNavigation.Instance.PushAsync(modal);
        }

        private async void BtnLC_Clicked(object sender, EventArgs e)
        {
            ModalPopUp modal = new ModalPopUp("Preparando Repertório...", repertorio, 18);
            await PopupNavigation.Instance.PushAsync(modal);
        }
    }
}
