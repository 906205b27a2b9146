/*
 * Checks that the settings objects turn WPF colours and JSON-loaded values into System.Drawing
 * render objects. It also checks that the Display attributes on the pen settings and the dash
 * styles give readable names. The heatmap test checks the ends and the order of the palette
 * colours. The last test reads the ComboBoxEditor attribute on FontSetting.FontFamily and asks it
 * for the font names, so it expects DejaVu Sans to be installed.
 */
using System.ComponentModel.DataAnnotations;
using System.Drawing;
using System.Linq;
using BRARIVIA.Attributes.Editors;
using BRARIVIA.Rendering.Heatmap;
using BRARIVIA.Rendering.Settings;
using Newtonsoft.Json;
using Xunit;
using WpfColor = System.Windows.Media.Color;

namespace Tests.Rendering
{
	/// <summary>
	/// Pen, brush and font settings, dash styles and heatmap palettes.
	/// </summary>
	public class SettingsTests
	{
		[Fact]
		public void SettingsBuildTheirRenderObjects()
		{
			// Width 0 still gives a render pen one unit wide, and DashDot gives the dash pattern
			// 2, 2, 1, 2.
			var pen = new PenSettings { Color = WpfColor.FromRgb(10, 20, 30), LineDashStyle = LineDashStyle.DashDot, Width = 0 };
			var brush = new BrushSettings { StartColor = WpfColor.FromRgb(255, 0, 0), EndColor = WpfColor.FromRgb(0, 0, 255) };
			// This is taken before UseEndColor is set: that object keeps false, while RenderObject
			// read after the change reports true.
			var gradient = brush.RenderObject;
			brush.UseEndColor = true;
			// Object form: FontStyle 3 is Bold plus Italic in System.Drawing flags, and the size
			// 12.7 comes out as 12 in the render object.
			var font = JsonConvert.DeserializeObject<FontSetting>("{\"FontFamily\":\"DejaVu Sans\",\"Size\":12.7,\"FontStyle\":3}");
			// String form, as family, size in points and style; the size 9.75 comes out as 9.
			var text = JsonConvert.DeserializeObject<FontSetting>("\"DejaVu Sans, 9.75pt, style=Italic\"");

			Assert.Equal(Color.FromArgb(255, 10, 20, 30), pen.RenderObject.Color);
			Assert.Equal(1, pen.RenderObject.Width);
			Assert.Equal(new float[] { 2, 2, 1, 2 }, pen.RenderObject.DashPattern);
			Assert.False(gradient.UseEndColor);
			Assert.True(brush.RenderObject.UseEndColor);
			Assert.Equal(Color.FromArgb(255, 0, 0, 255), brush.RenderObject.EndColor);
			Assert.Equal(new object[] { "DejaVu Sans", 12f, FontStyle.Bold | FontStyle.Italic },
				new object[] { font.RenderObject.FontFamily, font.RenderObject.Size, font.RenderObject.Style });
			Assert.Equal(new object[] { "DejaVu Sans", 9, FontStyle.Italic }, new object[] { text.FontFamily, text.Size, text.RenderObject.Style });
			Assert.Equal("Line dash style", typeof(PenSettings).GetProperty(nameof(PenSettings.LineDashStyle))
				.GetCustomAttributes(typeof(DisplayAttribute), false).Cast<DisplayAttribute>().Single().GetName());
			Assert.Equal("DashDot", typeof(LineDashStyle).GetField(nameof(LineDashStyle.DashDot))
				.GetCustomAttributes(typeof(DisplayAttribute), false).Cast<DisplayAttribute>().Single().GetName());
		}

		[Fact]
		public void HeatmapPalettesRunFromTransparentToTheLastColour()
		{
			Assert.Equal(Color.Transparent, HeatmapExtensions.GetColor(HeatmapTypes.DarkToRed, 0));
			// DarkToRed runs from transparent at 0 to opaque red at 100.
			Assert.Equal(Color.FromArgb(255, 255, 0, 0), HeatmapExtensions.GetColor(HeatmapTypes.DarkToRed, 100));
			// A value of 150 still yields the last Grayscale colour, opaque white.
			Assert.Equal(Color.FromArgb(255, 255, 255, 255), HeatmapExtensions.GetColor(HeatmapTypes.Grayscale, 150));
			// Lower values give darker greys, so the red channel grows with the value.
			Assert.True(HeatmapExtensions.GetColor(HeatmapTypes.Grayscale, 25).R < HeatmapExtensions.GetColor(HeatmapTypes.Grayscale, 75).R);
		}

		[Fact]
		public void FontFamilyEditorListsInstalledFonts()
		{
			var editor = (ComboBoxEditorAttribute)typeof(FontSetting).GetProperty(nameof(FontSetting.FontFamily))
				.GetCustomAttributes(typeof(ComboBoxEditorAttribute), false).Single();

			// The editor takes a FontSetting instance and returns the font names as strings.
			Assert.Contains("DejaVu Sans", editor.GetItemsSource(new FontSetting("DejaVu Sans", 9)).Cast<string>());
		}
	}
}
