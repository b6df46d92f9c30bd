/*
 * Component class with a static ForceToSpeaker method that can be called without an instance.
 */
using UnityEngine;

public class iPhoneSpeaker : MonoBehaviour
{
    public static void ForceToSpeaker ()
    {
    }
}
