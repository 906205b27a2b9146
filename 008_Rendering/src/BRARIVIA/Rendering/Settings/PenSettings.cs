/*
 * Describes a pen as a colour, a dash style and a width, and turns them into a RenderPen through
 * the base class, rebuilding it on every property change. The field initializers run before the
 * base constructor, which then installs a black default pen from CreateDefaultRenderObject.
 */
using System;
using System.ComponentModel.DataAnnotations;
using BRARIVIA.Rendering.Properties;
using BRARIVIA.Rendering.Tools;
using System.Windows.Media;
using System.Runtime.Serialization;
using System.ComponentModel;

namespace BRARIVIA.Rendering.Settings
{
  [TypeConverter(typeof(ExpandableObjectConverter))]
  public class PenSettings : RenderSettingsBase<RenderPen>
  {
    public PenSettings()
    {
    }

    private LineDashStyle _lineDashStyle;
    private int _width = 1;
    private System.Windows.Media.Color _color = Colors.Black;

    [Display(ResourceType = typeof(Resources), Name = "Color", GroupName="Common", Order = 20)]
    [DataMember]
    public System.Windows.Media.Color Color
    {
      get => _color;
      set => SetProperty(ref _color, value);
    }

    [Display(ResourceType = typeof(Resources), Name = "LineDashStyle", GroupName="Common", Order = 30)]
    [DataMember]
    public LineDashStyle LineDashStyle
    {
      get => _lineDashStyle;
      set => SetProperty(ref _lineDashStyle, value);
    }

    [Display(ResourceType = typeof(Resources), Name = "Width", GroupName="Common", Order = 40)]
    public int Width
    {
      get => _width;
      // Widths below 1 are stored as 1, so a width of 0 or a negative width yields 1.
      set => SetProperty(ref _width, Math.Max(value, 1));
    }

    #region Clone

    public PenSettings Clone()
    {
      // Each assignment goes through a setter, so the copy ends up with a RenderPen created by its
      // own instance.
      return new PenSettings
      {
        Color = Color,
        LineDashStyle = LineDashStyle,
        Width = Width
      };
    }

    #endregion

    #region RenderSettingsBase<Pen> Members

    protected override RenderPen CreateDefaultRenderObject()
    {
      return new RenderPen(System.Drawing.Color.Black);
    }

    protected override RenderPen GenerateRenderObject()
    {
      var pen = new RenderPen(Color.ToDrawingColor(), Width);

      // Solid uses an empty pattern. A value not listed here throws from whichever setter
      // triggered the rebuild, after that setter has already stored its field.
      switch (LineDashStyle)
      {
        case LineDashStyle.Solid:
          pen.DashPattern = Array.Empty<float>();
          break;
        case LineDashStyle.Dash:
          pen.DashPattern = new float[] { 2, 2 };
          break;
        case LineDashStyle.Dot:
          pen.DashPattern = new float[] { 1, 2 };
          break;
        case LineDashStyle.DashDot:
          pen.DashPattern = new float[] { 2, 2, 1, 2 };
          break;
        case LineDashStyle.DashDotDot:
          pen.DashPattern = new float[] { 2, 2, 1, 2, 1, 2 };
          break;
        default:
          throw new ArgumentOutOfRangeException();
      }

      return pen;
    }

    #endregion
  }
}
