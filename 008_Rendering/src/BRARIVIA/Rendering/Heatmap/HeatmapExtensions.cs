/*
 * Turns a heatmap type and a percentage into a color, using color lists sampled once from gradient
 * images. Initialize copies each embedded image into a temporary bitmap and takes one pixel per
 * column from row 5 as that type's palette. GetColor calls Initialize on first use and then scales
 * the percentage onto the list. TryGetImage hands out the gradient images themselves.
 */
using System.Collections.Generic;
using System.Drawing;
using BRARIVIA.Rendering.Properties;

namespace BRARIVIA.Rendering.Heatmap
{
    public static class HeatmapExtensions
    {
        #region Class data

        /// <summary>
        /// Set at the end of Initialize, inside the lock, so a repeat call returns without adding
        /// the pixels a second time.
        /// </summary>
        private static bool initialized;

        private static readonly Dictionary<HeatmapTypes, Image> heatmapImages = new Dictionary<HeatmapTypes, Image>
        {
            {HeatmapTypes.DarkToOrange, Resources.heatmap_dark_orange},
            {HeatmapTypes.DarkToRed, Resources.heatmap_dark_red},
            {HeatmapTypes.LightToRed, Resources.heatmap_light_red},
            {HeatmapTypes.Grayscale, Resources.heatmap_grayscale}
        };

        private static readonly Dictionary<HeatmapTypes, List<Color>> palettes = new Dictionary<HeatmapTypes, List<Color>>();

        private static readonly object syncObj = new object();

        #endregion

        #region Class methods

        public static void Initialize()
        {
            lock (syncObj)
            {
                if (initialized)
                {
                    return;
                }

                Bitmap image;
                List<Color> palette;

                foreach (var kv in heatmapImages)
                {
                    // The copy is disposed after sampling, and the resource image stays in
                    // heatmapImages for TryGetImage.
                    using (image = new Bitmap(kv.Value))
                    {
                        if (!palettes.TryGetValue(kv.Key, out palette))
                        {
                            palette = new List<Color>();
                            palettes[kv.Key] = palette;
                        }

                        for (int x = 0; x < image.Width; x++)
                        {
                            var color = image.GetPixel(x, 5);
                            palette.Add(color);
                        }
                    }
                }

                initialized = true;
            }
        }

        public static Color GetColor(HeatmapTypes type, int percent)
        {
            if (!initialized)
            {
                Initialize();
            }
            // Zero percent and an unknown type both return Transparent, not the first palette
            // color.
            if (percent == 0)
            {
                return Color.Transparent;
            }
            List<Color> palette;
            if (!palettes.TryGetValue(type, out palette))
            {
                return Color.Transparent;
            }
            // The index is scaled, rounded and then clamped. With 256 colors, 50 percent gives
            // 12799 / 100 = 127.99, which rounds to 128; 100 percent gives 255.99, which rounds to
            // 256 and is clamped to 255.
            int index = System.Convert.ToInt32(((decimal)(percent * palette.Count - 1)) / new decimal(100));
            if (index < 0)
            {
                index = 0;
            }
            if (index > palette.Count - 1)
            {
                index = palette.Count - 1;
            }
            return palette[index];
        }

        #endregion

        #region Other

        public static Image TryGetImage(this HeatmapTypes type)
        {
            Image image;
            if (heatmapImages.TryGetValue(type, out image))
            {
                return image;
            }

            
            
            return null;
        }
        #endregion

    }
}
