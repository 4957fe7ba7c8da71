/*
 * Highlights the tapped side-menu entry by turning its title label white and setting the
 * previously highlighted entry's label back to black. A button shows a toast asking for a rating
 * and then opens the store page in the system browser.
 */
using Repertorio.ModelDB;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Repertorio
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MasterMenu : ContentPage
    {
        public MasterMenu()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Last highlighted cell. It starts as a new cell that belongs to no menu.
        /// </summary>
        ExtendedViewCell previousCell = new ExtendedViewCell();
        private void ExtendedViewCell_Tapped(object sender, EventArgs e)
        {
            ExtendedViewCell viewCell = (ExtendedViewCell)sender;
            // Label do lateral
            Label label = (Label)viewCell.FindByName("lblTitulo");
            label.TextColor = Color.White;

            if (previousCell != viewCell)
            {
                // Keeps a failed label lookup on the previous cell, such as the initial one, from
                // aborting the tap; the error is only written to the console.
                try
                {
                    Label label2 = (Label)previousCell.FindByName("lblTitulo");
                    label2.TextColor = Color.Black;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
                previousCell = viewCell;
            }
            else
            {
                previousCell = viewCell;
            }
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            DependencyService.Get<IToast>().Show("Por favor, nos ajude concedendo uma avaliação.");
            await Browser.OpenAsync("https://play.google.com/store/apps/details?id=YOUR_APP_ID", BrowserLaunchMode.SystemPreferred);
        }
    }
}
