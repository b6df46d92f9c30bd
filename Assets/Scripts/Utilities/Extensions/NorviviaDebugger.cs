using UnityEngine;

public static class NorviviaDebugger
{
    public static void DebugLog(object message, Object context = null, string methodName = null)
    {
        // The "Type.method: " prefix appears only when there is a context, and methodName alone is
        // dropped. A destroyed Unity object counts as null in this test.
        Debug.Log((context != null ? context.GetType().Name + (methodName != null ? "." + methodName : string.Empty) + ": " : string.Empty) + message);
    } // end of DebugLog()
} // end of class NorviviaDebugger
