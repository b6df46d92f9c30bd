/*
 * Generic response contract that exposes raw bytes, typed data, an error, text, a texture and a
 * sprite.
 */
using UnityEngine;

namespace JalsaLio.Extensions.Generic
{
    public interface IWWWGenericResponse<T>
    {
        byte[] bytes { get; }

        T data { get; }

        string error { get; }

        string text { get; }

        Texture2D texture { get; }

        Sprite sprite { get; }
    }
}
