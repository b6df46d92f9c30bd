/*
 * Untyped response contract with bytes, object data, an error, text, a texture and a sprite.
 */
using UnityEngine;

namespace JalsaLio.Extensions
{
    public interface IWWWResponse
    {
        byte[] bytes { get; }
        object data { get; }
        string error { get; }
        string text { get; }

        Texture2D texture { get; }
        Sprite sprite { get; }
    }
}
