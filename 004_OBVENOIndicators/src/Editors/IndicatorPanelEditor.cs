/*
 * Property-grid editor that picks an indicator's panel from a combo box. The list of panels comes
 * from the indicator's data provider, and the combo's selected value is bound two-way to the grid
 * item's Value.
 */
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;

namespace OBVENO.Indicators.Editors
{
    public class IndicatorPanelEditor : TypeEditor<ComboBox>
    {
        protected override void SetValueDependencyProperty()
        {
            ValueProperty = Selector.SelectedValueProperty;
        }

        protected override void ResolveValueBinding(
            Xceed.Wpf.Toolkit.PropertyGrid.PropertyItem propertyItem)
        {
            var indicator = propertyItem.Instance as Indicator;

            // When the edited object is not an Indicator or has no data provider, an empty list is
            // shown, so the combo opens with no choices.
            Editor.ItemsSource = indicator != null && indicator.DataProvider != null
                ? indicator.DataProvider.Panels
                : new ObservableCollection<string>();
            BindingOperations.SetBinding(Editor, Selector.SelectedValueProperty, new Binding("Value")
            {
                Source = propertyItem, Mode = BindingMode.TwoWay
            });
        }
    }
}
