/*
 * Finds, by exact name, the first public instance method returning void on the component's runtime
 * type, inherited ones included, and returns null when none matches.
 */
using UnityEngine;
using System.Reflection;


public static class iTweenExtensions {
    public static MethodInfo GetMethod(this MonoBehaviour comp,string methodName)
    {
        var methods = comp.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance);
        MethodInfo m = null;
        for (int i = 0; i < methods.Length; i++)
        {
            var method = methods[i];
            if (method.ReturnType == typeof(void))
            {
                if (method.Name == methodName)
                {
                    m = methods[i];
                    break;
                }
            }
        }
        return m;
    }


}
