/*
 * Contract for an ad that exposes a name, link, text and image texture.
 */
using UnityEngine;

public interface INorviViaAd
{
    string Name { get; }
    string Link { get; }
    string TextAd { get; }
    Texture2D ImageAd { get; }
}
