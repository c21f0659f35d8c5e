/*
 * Offers every colour that Colors defines as a drop-down item, each painted with its own brush and
 * labelled by the colour-name converter. SelectedBrush reads and writes the selection through the
 * items' Background brushes. Setting a different colour changes the selection, which raises
 * SelectionChanged and so SelectedBrushChanged.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Media;

namespace UnderGradFlash
{
    /// <summary>
    /// A drop-down list of colours, each named as Colors names it.
    /// </summary>
    public class BrushPickerDropDown : ComboBox
    {
        static readonly ColorNameToStringValueConverter names = new ColorNameToStringValueConverter();

        public BrushPickerDropDown()
        {
            // Colors exposes each colour as a public static property, so GetValue(null, null)
            // reads it with no instance and no index.
            foreach (var property in typeof(Colors).GetProperties(BindingFlags.Public | BindingFlags.Static))
                Items.Add(Item(new SolidColorBrush((Color)property.GetValue(null, null))));
            SelectionChanged += BrushPickerDropDown_SelectionChanged;
        }

        static ComboBoxItem Item(SolidColorBrush brush)
        {
            return new ComboBoxItem { Content = names.Convert(brush.Color, typeof(string), null, null), Background = brush };
        }

        /// <summary>
        /// The chosen colour's brush; a colour not in the list is added to it.
        /// </summary>
        public Brush SelectedBrush
        {
            get
            {
                var item = SelectedItem as ComboBoxItem;
                return item == null ? null : item.Background;
            }
            set
            {
                var color = ((SolidColorBrush)value).Color;
                // Items are matched by Color value, not by brush reference, so a new brush of a
                // listed colour selects the existing item instead of adding a second one.
                var item = Items.OfType<ComboBoxItem>().FirstOrDefault(i => ((SolidColorBrush)i.Background).Color == color);
                if (item == null)
                    Items.Add(item = Item(new SolidColorBrush(color)));
                SelectedItem = item;
            }
        }

        public event EventHandler<SelectedBrushEventArgs> SelectedBrushChanged;

        void BrushPickerDropDown_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A cleared selection raises nothing, so handlers always get a brush.
            if (SelectedItem != null && SelectedBrushChanged != null)
                SelectedBrushChanged(this, new SelectedBrushEventArgs(SelectedBrush));
        }
    }
}
