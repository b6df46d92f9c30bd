using UnityEngine;

public static class TextureScale
{
    /// <summary>
    /// Resizes the texture in place to newWidth x newHeight, sampling its pixels bilinearly.
    /// </summary>
    public static void Bilinear(Texture2D tex, int newWidth, int newHeight)
    {
        // GetPixels needs a readable texture and must run before Resize, which does not keep the
        // old pixels.
        int width = tex.width, height = tex.height;
        Color[] pixels = tex.GetPixels(0, 0, width, height);
        Color[] scaled = new Color[newWidth * newHeight];
        // Maps the first and last target pixel onto the first and last source pixel. Width 4 to 7
        // gives ratio 0.5, so x = 6 samples 3.0. A single target column samples column 0.
        float ratioX = newWidth > 1 ? (width - 1f) / (newWidth - 1f) : 0f;
        float ratioY = newHeight > 1 ? (height - 1f) / (newHeight - 1f) : 0f;

        for (int y = 0; y < newHeight; y++)
        {
            // y1 is clamped because the last row lands exactly on height - 1, where y0 + 1 would
            // leave the texture.
            int y0 = (int)(y * ratioY), y1 = System.Math.Min(y0 + 1, height - 1);
            float fy = y * ratioY - y0;
            for (int x = 0; x < newWidth; x++)
            {
                int x0 = (int)(x * ratioX), x1 = System.Math.Min(x0 + 1, width - 1);
                float fx = x * ratioX - x0;
                Color top = pixels[y0 * width + x0] * (1f - fx) + pixels[y0 * width + x1] * fx;
                Color bottom = pixels[y1 * width + x0] * (1f - fx) + pixels[y1 * width + x1] * fx;
                scaled[y * newWidth + x] = top * (1f - fy) + bottom * fy;
            }
        }

        // Apply uploads the new pixels; without it the GPU copy keeps the old image.
        tex.Resize(newWidth, newHeight);
        tex.SetPixels(scaled);
        tex.Apply();
    } // end of Bilinear()
} // end of class TextureScale
