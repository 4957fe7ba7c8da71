/*
 * A ListView that adds a bindable Isdragable flag; its constructor adds nothing to the base setup.
 */
using Xamarin.Forms;

namespace Repertorio
{
    public class DraggableListView : ListView
    {
        public bool Isdragable { get => (bool)GetValue(IsdragableProperty); set => SetValue(IsdragableProperty, value); }
        /// <summary>
        /// TwoWay by default, so a change made on the view flows back to the bound source.
        /// </summary>
        public static readonly BindableProperty IsdragableProperty =
            BindableProperty.Create(
              nameof(Isdragable),
              typeof(bool),
              typeof(DraggableListView),
              null,
              BindingMode.TwoWay);


        public DraggableListView()
        {
    
        }
    }
}
