/*
 * Reads a FontSetting from JSON written either as an object of named properties or as a string in
 * System.Drawing.FontConverter's format; any other token gives a sans-serif, size 8 setting.
 * Writing is not supported, and WriteJson throws NotSupportedException.
 */
using System;
using System.Windows.Media;
using Newtonsoft.Json;

namespace BRARIVIA.Rendering.Settings
{
  public class FontSettingJsonConverter : JsonConverter<FontSetting>
  {
    private readonly bool _canWrite;

    #region Helpers

    /// <summary>
    /// Starts from sans-serif size 8, so absent keys keep those values, then walks tokens up to
    /// EndObject. A token with a string value is taken as a key, and the matching ReadAs call
    /// consumes its value. Keys apply in order, so a FontStyle after Bold overwrites it.
    /// </summary>
    FontSetting LoadFormReader(JsonReader reader)
    {
      string key = null;

      var instance = new FontSetting(System.Drawing.FontFamily.GenericSansSerif.Name, 8);
      while (reader.Read() && reader.TokenType != JsonToken.EndObject)
      {
        var value = reader.Value as string;
        key = value;
        if (key == null)
          continue;

        switch (key)
        {
          case "<font-family-alias>":
          case "FontFamily":
            instance.FontFamily = reader.ReadAsString();
            break;
          case "Size":
            // The number is truncated and then clamped by the Size setter: 9.75 becomes 9, 3
            // becomes 5, and null becomes 8.
            instance.Size = (int)(reader.ReadAsDouble() ?? 8);
            break;
          case "Bold":
            instance.Bold = reader.ReadAsBoolean() ?? false;
            break;
          case "Italic":
            instance.Italic = reader.ReadAsBoolean() ?? false;
            break;
          case "Strikeout":
            instance.Strikeout = reader.ReadAsBoolean() ?? false;
            break;
          case "Underline":
            instance.Underline = reader.ReadAsBoolean() ?? false;
            break;
          case "FontStyle":
            // The integer is a FontStyle bit set: 5 (Bold 1 plus Underline 4) sets Bold and
            // Underline and clears Italic and Strikeout.
            var style = (System.Drawing.FontStyle?)reader.ReadAsInt32() ?? default;
            instance.Bold = (style & System.Drawing.FontStyle.Bold) == System.Drawing.FontStyle.Bold;
            instance.Italic = (style & System.Drawing.FontStyle.Italic) == System.Drawing.FontStyle.Italic;
            instance.Strikeout = (style & System.Drawing.FontStyle.Strikeout) == System.Drawing.FontStyle.Strikeout;
            instance.Underline = (style & System.Drawing.FontStyle.Underline) == System.Drawing.FontStyle.Underline;
            break;
        }
      }

      return instance;
    }

    static readonly System.Drawing.FontConverter _fontConverter = new System.Drawing.FontConverter();
    FontSetting LoadFormString(string font)
    {
      // A parsed size such as 9.75 is truncated to 9. If the result is not a Font, the default
      // setting is returned.
      var data = _fontConverter.ConvertFromString(font) as System.Drawing.Font;

      if (data != null)
        return new FontSetting(data.FontFamily.Name, (int)data.Size)
        {
          FontFamily = data.FontFamily.Name,
          Size = (int)data.Size,
          Bold = data.Bold,
          Italic = data.Italic,
          Strikeout = data.Strikeout,
          Underline = data.Underline
        };

      return new FontSetting(System.Drawing.FontFamily.GenericSansSerif.Name, 8);
    }

    #endregion

    public override bool CanWrite => _canWrite;

    public override void WriteJson(JsonWriter writer, FontSetting value, JsonSerializer serializer)
    {
      throw new NotSupportedException();
    }

    public override FontSetting ReadJson(JsonReader reader, Type objectType, FontSetting existingValue,
      bool hasExistingValue, JsonSerializer serializer)
    {
      // Dispatches on the current token. existingValue is not used, so every branch returns a new
      // instance.
      switch (reader.TokenType)
      {
        case JsonToken.StartObject:
          return LoadFormReader(reader);
        case JsonToken.String:
          return LoadFormString(reader.Value?.ToString());
        default:
          return new FontSetting(System.Drawing.FontFamily.GenericSansSerif.Name, 8);
      }
    }
  }
}
