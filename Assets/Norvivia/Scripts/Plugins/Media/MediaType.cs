/*
 * Two-value enum that labels a media item as either an image or a video.
 */
using UnityEngine;

namespace Norvivia.Native
{
    public enum MediaType
    {
        Image,
        Video
    }
}
