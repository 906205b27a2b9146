/*
 * Describes a brush as a start colour, an end colour and a flag choosing between them, and keeps
 * the base class's RenderObject in step: every setter goes through SetProperty, which rebuilds the
 * brush with GenerateRenderObject.
 */
using BRARIVIA.Rendering.Properties;
using System.ComponentModel.DataAnnotations;
using BRARIVIA.Rendering.Tools;

namespace BRARIVIA.Rendering.Settings
{
  public class BrushSettings : RenderSettingsBase<RenderBrush>
  {
    System.Windows.Media.Color _startColor;
    System.Windows.Media.Color _endColor;
    bool _useEndColor;

    #region RenderSettingsBase<RenderBrush> Members

    /// <summary>
    /// Called from the base constructor before any property is set, so a new instance starts with a
    /// transparent brush.
    /// </summary>
    protected override RenderBrush CreateDefaultRenderObject()
    {
      return new RenderBrush(System.Windows.Media.Colors.Transparent.ToDrawingColor());
    }

    protected override RenderBrush GenerateRenderObject()
    {
      // With UseEndColor off, EndColor is ignored and a single-colour brush is built.
      if (!UseEndColor)
        return new RenderBrush(StartColor.ToDrawingColor());

      return new RenderBrush(StartColor.ToDrawingColor(), EndColor.ToDrawingColor());
    }

    #endregion

    [Display(ResourceType = typeof(Resources), Name = "StartColor", Order = 1)]
    public System.Windows.Media.Color StartColor
    {
      get => _startColor;
      set => SetProperty(ref _startColor, value);
    }

    [Display(ResourceType = typeof(Resources), Name = "EndColor", Order = 2)]
    public System.Windows.Media.Color EndColor
    {
      get => _endColor;
      set => SetProperty(ref _endColor, value);
    }

    [Display(ResourceType = typeof(Resources), Name = "UseEndColor", Order = 3)]
    public bool UseEndColor
    {
      get => _useEndColor;
      set => SetProperty(ref _useEndColor, value);
    }
  }
}
