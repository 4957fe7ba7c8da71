/*
 * Page that shows the text passed to its constructor and sets its banner's ad unit by platform.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Repertorio.BuscaMusica
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MusicaDicionario : ContentPage
    {
      
       
        public MusicaDicionario( string dicionario)
        {
            // Must run first, since it builds the XAML elements used below.
            InitializeComponent();
         

                // Platforms other than Android or iOS keep the default ad unit.
                if (Device.RuntimePlatform == "Android")
            {
                adMobView.AdUnitId = AdMobView.dicionarioAndroid;
            }
            else if (Device.RuntimePlatform == "iOS")
            {
                adMobView.AdUnitId = AdMobView.admobIOS;
            }

            lblDicionario.Text = dicionario;
          

        }

       
     
    }
}
