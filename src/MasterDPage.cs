/*
 * Builds the app's main page: a side menu of six entries, where choosing one replaces the Detail
 * area with a fresh NavigationPage around that entry's page, starting on song search.
 */
using Repertorio.ModelDB;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Repertorio
{
    /// <summary>
    /// The side menu (Master) and the page it opened (Detail, in a NavigationPage). The pages'
    /// back buttons set the menu's SelectedItem to 0, the first entry.
    /// </summary>
    public class MasterDPage : MasterDetailPage
    {
        /// <summary>
        /// Order matters: an int SelectedItem is an index into this list, so 0 is song search. Each
        /// TargetType needs a public parameterless constructor for Activator.
        /// </summary>
        List<MasterMenuItem> itensMenu = new List<MasterMenuItem>
        {
            new MasterMenuItem { Icon = "\uf002 ", Title = "Buscar Músicas", TargetType = typeof(BuscaMusica.MainPage) },
            new MasterMenuItem { Icon = "\uf019 ", Title = "Músicas Baixadas", TargetType = typeof(MusicaOf.MainPage) },
            new MasterMenuItem { Icon = "\uf56f ", Title = "Importar Música", TargetType = typeof(MusicaImp.MainPage) },
            new MasterMenuItem { Icon = "\uf1c7 ", Title = "Meus Repertórios", TargetType = typeof(Repe.MainPage) },
            new MasterMenuItem { Icon = "\uf56f ", Title = "Importar Repertório", TargetType = typeof(Repe.RepertorioImportar) },
            new MasterMenuItem { Icon = "\uf1ce ", Title = "Metrônomo", TargetType = typeof(BuscaMusica.MusicaMetronomo) },
        };

        public MasterDPage()
        {
            var menu = new MasterMenu();
            menu.LV1.ItemsSource = itensMenu;
            menu.LV1.ItemSelected += LV1_ItemSelected;

            Master = menu;
            Detail = new NavigationPage(new BuscaMusica.MainPage());
        }

        private void LV1_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // A tap gives the MasterMenuItem itself; an int gives the entry at that index, so 3
            // opens Meus Repertórios; null or any other type leaves the page as it is.
            var item = e.SelectedItem is int indice ? itensMenu[indice] : e.SelectedItem as MasterMenuItem;
            if (item == null)
            {
                return;
            }

            // A new page instance and a new stack every time, so the previous Detail stack is
            // dropped.
            Detail = new NavigationPage((Page)Activator.CreateInstance(item.TargetType));
            IsPresented = false;
        }
    }
}
