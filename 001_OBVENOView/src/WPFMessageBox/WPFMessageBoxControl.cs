/*
 * A control with no logic of its own; its look comes entirely from the default style keyed to its
 * type.
 */
namespace OBVENO.View.WPFMessageBox
{
  using System.Windows;
  using System.Windows.Controls;
  public class WPFMessageBoxControl : Control
  {
    static WPFMessageBoxControl()
    {
      DefaultStyleKeyProperty.OverrideMetadata(typeof(WPFMessageBoxControl),
        new FrameworkPropertyMetadata(typeof(WPFMessageBoxControl)));
    }
  }
}
