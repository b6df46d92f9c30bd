using UnityEngine;

public static class AspectRatio
{
    /// <summary>
    /// The size that fits the sprite inside maxWidth x maxHeight, keeping its aspect ratio.
    /// </summary>
    public static Vector2 Resize(Sprite sprite, float maxWidth, float maxHeight)
    {
        // Min picks the tighter side, so both limits hold, and it can also enlarge. A 200x100
        // sprite in 100x100 gives min(0.5, 1) = 0.5, so 100x50.
        float scale = System.Math.Min(maxWidth / sprite.rect.width, maxHeight / sprite.rect.height);
        return new Vector2(sprite.rect.width * scale, sprite.rect.height * scale);
    } // end of Resize()
} // end of class AspectRatio
