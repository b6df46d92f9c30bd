/*
 * Extension helpers that forward log messages to NorviviaDebugger.
 */
using UnityEngine;

public static class ObjectExtensions
{
    public static void Log(this Object context, System.Object message = null, bool onEditorOnly = true)
    {
        // With onEditorOnly true, the default, nothing is logged; only false forwards.
        if (onEditorOnly)
        {
        }
        else
        {
            NorviviaDebugger.DebugLog(message, context);
        }
    } // end of Log()

    public static void DebugLog(this System.Object message, System.Object context = null, string methodName = null)
    {
        // A non-UnityEngine.Object context becomes null through the `as` cast.
        NorviviaDebugger.DebugLog(message, context as Object, methodName);
    } // end of DebugLog()
} // end of class ObjectExtensions
