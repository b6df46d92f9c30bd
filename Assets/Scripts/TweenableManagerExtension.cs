/*
 * Registers groups with the iTweenManager singleton and fetches them by key; Group returns null
 * for an unknown key, and Group<T> casts that result to T.
 */
using UnityEngine;

public static class TweenableManagerExtension
{
    public static void AddToGroups(this ITweenableGroup group)
    {
        iTweenManager.Instance.Add(group);
    }

    public static void PlayGroup()
    {

    }

    public static ITweenableGroup Group(this MonoBehaviour mono, string key)
    {
        ITweenableGroup group = null;

        if(iTweenManager.Instance.ContainsKey(key))
        {
            group = iTweenManager.Instance.GetGroup(key);
        }

        return group;
    }

    public static T Group<T>(this MonoBehaviour mono, string key)
    {
        return (T)mono.Group(key);
    }
}
