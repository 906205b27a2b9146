/*
 * Describes a font as a family, a size and four style flags, and turns them into a RenderFont
 * through the base class: each setter calls SetProperty, which rebuilds RenderObject from
 * GenerateRenderObject. CreateFontStyle folds the style flags into one System.Drawing.FontStyle,
 * and FontFamilyList feeds the family editor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using BRARIVIA.Attributes.Editors;
using BRARIVIA.Rendering.Properties;
using BRARIVIA.Rendering.Tools;
using System.Drawing;
using System.Drawing.Text;
using Newtonsoft.Json;

namespace BRARIVIA.Rendering.Settings
{
  [JsonConverter(typeof(FontSettingJsonConverter))]
  public class FontSetting : RenderSettingsBase<RenderFont>
  {
    /// <summary>
    /// The base constructor has already built a RenderObject by this point, with FontFamily still
    /// null and Size 0. Setting FontFamily first rebuilds it with Size still 0, and setting Size
    /// then rebuilds it with both values.
    /// </summary>
    public FontSetting(String fontFamily, int size)
    {
      FontFamily = fontFamily;
      Size = size;
    }

    private int _size;
    private string _fontFamily;
    private bool _bold;
    private bool _italic;
    private bool _strikeout;
    private bool _underline;

    [Display(ResourceType = typeof(Resources), Name = "Size", Order = 1)]
    public int Size
    {
      get => _size;
      // Values below 5 are raised to 5 before comparison and storage, so Size = 3 stores 5 and
      // raises no change if 5 was already stored.
      set => SetProperty(ref _size, Math.Max(value, 5));
    }

    [Display(ResourceType = typeof(Resources), Name = "FontFamily", Order = 2)]
    [ComboBoxEditor(typeof(FontFamilyList), IsTextEditable = true, AutoComplete = true)]
    public string FontFamily
    {
      get => _fontFamily;
      set => SetProperty(ref _fontFamily, value);
    }

    [Display(ResourceType = typeof(Resources), Name = "Bold", Order = 3)]
    public bool Bold
    {
      get => _bold;
      set => SetProperty(ref _bold, value);
    }

    [Display(ResourceType = typeof(Resources), Name = "Italic", Order = 3)]
    public bool Italic
    {
      get => _italic;
      set => SetProperty(ref _italic, value);
    }

    [Display(ResourceType = typeof(Resources), Name = "Underline", Order = 4)]
    public bool Underline
    {
      get => _underline;
      set => SetProperty(ref _underline, value);
    }

    [Display(ResourceType = typeof(Resources), Name = "Strikeout", Order = 5)]
    public bool Strikeout
    {
      get => _strikeout;
      set => SetProperty(ref _strikeout, value);
    }

    public override string ToString()
    {
      return string.Empty;
    }

    #region FontStyle set-get

    private FontStyle CreateFontStyle()
    {
      // Flags are added onto Regular, which is zero, so Bold plus Underline gives Bold | Underline
      // and no flags gives Regular.
      var fontStyle = FontStyle.Regular;
      if (Bold)
        fontStyle |= FontStyle.Bold;
      if (Italic)
        fontStyle |= FontStyle.Italic;
      if (Strikeout)
        fontStyle |= FontStyle.Strikeout;
      if (Underline)
        fontStyle |= FontStyle.Underline;
      return fontStyle;
    }

    #endregion

    #region RenderSettingsBase<RenderFont> Members

    protected override RenderFont GenerateRenderObject()
    {
      var style = CreateFontStyle();
      return new RenderFont(FontFamily, Size, style);
    }

    protected override RenderFont CreateDefaultRenderObject()
    {
      return GenerateRenderObject();
    }

    #endregion

    /// <summary>
    /// The installed font names offered by the FontFamily editor.
    /// </summary>
    private sealed class FontFamilyList : List<string>
    {
      /// <summary>
      /// Takes the names of the font families installed on the machine each time a list is
      /// constructed.
      /// </summary>
      public FontFamilyList()
        : base(new InstalledFontCollection().Families.Select(family => family.Name))
      {
      }
    }
  }
}
