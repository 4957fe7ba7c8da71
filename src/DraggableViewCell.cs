/*
 * A ViewCell subclass with no members beyond an empty constructor.
 */
using Xamarin.Forms;

namespace Repertorio
{
    public class DraggableViewCell : ViewCell
    {
        public DraggableViewCell()
        {

        }
    }
}
