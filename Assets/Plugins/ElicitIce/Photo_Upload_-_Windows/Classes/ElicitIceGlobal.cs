/*
 * Delegate type for callbacks that receive a file path to an image.
 */
using UnityEngine;

namespace ElicitIce
{
    public delegate void ImageResultFunc(string pathToImg);
}
