/*
 * A radio button that shows an integer Volume as its content, centred both ways. The constructor
 * binds Content to the button's own Volume property, so a change to Volume updates the displayed
 * number.
 */
namespace OBVENO.View
{
  using System.Windows;
  using System.Windows.Controls;
  using Utils.Xaml;

  public class VolumeButton : RadioButton
  {
    public VolumeButton()
    {
      this.SetBinding(ContentProperty, this, "Volume");
      VerticalContentAlignment = VerticalAlignment.Center;
      HorizontalContentAlignment = HorizontalAlignment.Center;
    }

    /// <summary>
    /// Defaults to 0 and binds two-way by default, so a plain binding writes changes back to its
    /// source.
    /// </summary>
    public static readonly DependencyProperty VolumeProperty =
      DependencyProperty.Register("Volume", typeof (int), typeof (VolumeButton), new FrameworkPropertyMetadata(
                                                                                   0,
                                                                                   FrameworkPropertyMetadataOptions.
                                                                                     BindsTwoWayByDefault));

    public int Volume
    {
      get { return (int) GetValue(VolumeProperty); }
      set { SetValue(VolumeProperty, value); }
    }
  }
}
