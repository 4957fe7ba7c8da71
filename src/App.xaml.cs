/*
 * Starts the app once App.xaml is loaded, with the side-menu page MasterDPage as its main page.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Repertorio
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();

            MainPage = new MasterDPage();
        }
    }
}
