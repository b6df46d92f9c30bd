using UnityEngine;

public static class ObjectExtentions
{
    public static void Log(this Object context, System.Object message, bool onEditorOnly = true)
    {
        if (onEditorOnly)
        {
        }
        else
        {
            NorviviaDebugger.DebugLog(message, context);
        }
    } // end of Log()
} // end of class ObjectExtentions
