// Stand-in for Rg.Plugins.Popup (not served here): a popup page and the stack of popups shown
// over the app. Only the members the app calls.
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : Xamarin.Forms.ContentPage
    {
    }
}

namespace Rg.Plugins.Popup.Services
{
    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }

        Task PushAsync(PopupPage page, bool animate = true);

        Task PopAllAsync(bool animate = true);
    }

    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new PilhaPopups();

        class PilhaPopups : IPopupNavigation
        {
            readonly List<PopupPage> pilha = new List<PopupPage>();

            public IReadOnlyList<PopupPage> PopupStack => pilha;

            /// <summary>
            /// The animate argument is ignored; the library animates the popup in and out when it
            /// is true.
            /// </summary>
            public Task PushAsync(PopupPage page, bool animate = true)
            {
                pilha.Add(page);
                page.Parent = Xamarin.Forms.Application.Current;
                page.SendAppearing();
                return Task.CompletedTask;
            }

            public Task PopAllAsync(bool animate = true)
            {
                var fechadas = pilha.ToArray();
                pilha.Clear();
                foreach (var page in fechadas)
                {
                    page.SendDisappearing();
                    page.Parent = null;
                }
                return Task.CompletedTask;
            }
        }
    }
}
