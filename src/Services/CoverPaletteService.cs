/*
 * Picks a dominant colour from a cover image. The image is shrunk to 32 by 32 pixels, each pixel
 * is sorted into a coarse colour bucket, and the average of the most populated bucket is returned.
 * A fixed fallback colour is used for a null image and when every pixel is filtered out.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace music.Services;

public static class CoverPaletteService
{
    public static Color Extract(BitmapSource? source)
    {
        if (source is null) return Color.FromRgb(54, 103, 81);
        // The scale factors bring any source size to 32 by 32, which the fixed buffer size and the
        // 128-byte stride depend on; Bgra32 stores each pixel as blue, green, red, alpha, and
        // alpha is ignored.
        var small = new FormatConvertedBitmap(new TransformedBitmap(source, new ScaleTransform(32.0 / source.PixelWidth, 32.0 / source.PixelHeight)), PixelFormats.Bgra32, null, 0);
        var pixels = new byte[32 * 32 * 4];
        small.CopyPixels(pixels, 32 * 4, 0);
        var buckets = new Dictionary<int, (int Count, long R, long G, long B)>();
        for (var offset = 0; offset < pixels.Length; offset += 4)
        {
            int blue = pixels[offset], green = pixels[offset + 1], red = pixels[offset + 2];
            var maximum = Math.Max(red, Math.Max(green, blue));
            var minimum = Math.Min(red, Math.Min(green, blue));
            // Near-black pixels (brightest channel below 25) and near-white ones (dimmest channel
            // above 235) are skipped so dark backgrounds and white borders cannot win.
            if (maximum < 25 || minimum > 235) continue;
            // Keeps the top three bits of each channel, giving 512 buckets; for example red 200,
            // green 100, blue 50 becomes 6 << 6 | 3 << 3 | 1 = 409.
            var key = (red >> 5) << 6 | (green >> 5) << 3 | (blue >> 5);
            var existing = buckets.GetValueOrDefault(key);
            buckets[key] = (existing.Count + 1, existing.R + red, existing.G + green, existing.B + blue);
        }
        if (buckets.Count == 0) return Color.FromRgb(54, 103, 81);
        // Averaging the real sums instead of using the bucket corner returns a colour the image
        // actually contains.
        var selected = buckets.Values.MaxBy(v => v.Count);
        return Color.FromRgb((byte)(selected.R / selected.Count), (byte)(selected.G / selected.Count), (byte)(selected.B / selected.Count));
    }
}
