/*
 * Shake animations slide an element left and right with shrinking amplitude (15, 10, then 5
 * units), awaiting each step. The long variant uses 150 ms steps instead of 50 ms.
 */
using Xamarin.Forms;

namespace Repertorio
{
    public class RepAnimations
    {
        /// <summary>
        /// Async void, so callers cannot await it; the six 50 ms steps take about 300 ms.
        /// </summary>
        public static async void ShakeAnimation(VisualElement control)
        {
            uint timeout = 50;
            await control.TranslateTo(-15, 0, timeout);
            await control.TranslateTo(15, 0, timeout);
            await control.TranslateTo(-10, 0, timeout);
            await control.TranslateTo(10, 0, timeout);
            await control.TranslateTo(-5, 0, timeout);
            await control.TranslateTo(5, 0, timeout);
            // Resets the offset so the element ends at its original position instead of 5 units
            // right.
            control.TranslationX = 0;
        }
        public static async void ShakeAnimationLong(VisualElement control)
        {
            uint timeout = 150;
            await control.TranslateTo(-15, 0, timeout);
            await control.TranslateTo(15, 0, timeout);
            await control.TranslateTo(-10, 0, timeout);
            await control.TranslateTo(10, 0, timeout);
            await control.TranslateTo(-5, 0, timeout);
            await control.TranslateTo(5, 0, timeout);
            control.TranslationX = 0;
        }
    }
}
