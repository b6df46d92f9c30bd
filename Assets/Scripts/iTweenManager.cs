/*
 * Keeps one scene-wide registry of tween groups keyed by their Key string. Instance reuses a
 * manager already in the scene or creates a GameObject carrying one on first use.
 */
using UnityEngine;
using System.Collections.Generic;

public class iTweenManager : MonoBehaviour {

    private static iTweenManager instance;

    private Dictionary<string,ITweenableGroup> tweenGroup = new Dictionary<string, ITweenableGroup>();

    public static iTweenManager Instance
    {
        get
        {
            if(instance == null)
            {
                instance = (iTweenManager)FindObjectOfType(typeof(iTweenManager));
            }
            if(instance == null)
            {
                GameObject go = new GameObject("iTweenManager");
                instance = go.AddComponent<iTweenManager>();
            }
            return instance;
        }
    }

    public void Add(ITweenableGroup group)
    {
        // A key already present keeps its first group; later groups with that key are ignored.
        if(!tweenGroup.ContainsKey(group.Key))
        {
            tweenGroup.Add(group.Key, group);
        }
    }

    public bool ContainsKey(string key)
    {
        return tweenGroup.ContainsKey(key);
    }

    public ITweenableGroup GetGroup(string key)
    {
        // Unknown keys give null rather than throwing.
        if(ContainsKey(key))
        {
            return tweenGroup[key];
        }

        return null;
    }
}
