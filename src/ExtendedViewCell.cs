/*
 * A ViewCell with bindable selection state and a selected background color. Assigning
 * IsSelecionado through its C# setter stores the value, then resets the lblTitulo label's text to
 * black on deselection; a binding that writes through SetValue skips that setter and the reset.
 */
using System;
using Xamarin.Forms;

namespace Repertorio
{
    public class ExtendedViewCell : ViewCell
    {
        public static readonly BindableProperty SelectedBackgroundColorProperty = BindableProperty.Create(
            "SelectedBackgroundColor",
            typeof(Color),
            typeof(ExtendedViewCell),
            Color.Default);

        public Color SelectedBackgroundColor
        {
            get => (Color)GetValue(SelectedBackgroundColorProperty);
            set => SetValue(SelectedBackgroundColorProperty, value);
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            switch (propertyName)
            {
                case nameof(IsSelecionado):
                    try
                    {
                        // FindByName returns null when no element has that name, so setting
                        // TextColor then throws; the catch rethrows it unchanged to the setter's
                        // caller.
                        if (!this.IsSelecionado)
                        {
                            ((Label)FindByName("lblTitulo")).TextColor = Color.Black;
                        }
                    }
                    catch (Exception)
                    {

                        throw;
                    }

                    break;

            }
        }

        public bool IsSelecionado
        {
            get => (bool)GetValue(IsSelecionadoProperty);
            set
            {
                // Stored first so NotifyPropertyChanged reads the new value.
                SetValue(IsSelecionadoProperty, value);
                NotifyPropertyChanged(nameof(IsSelecionado));
            }
        }

        public static readonly BindableProperty IsSelecionadoProperty = BindableProperty.Create(
            "IsSelecionado",
            typeof(bool),
            typeof(ExtendedViewCell),
            false);
    }
}
