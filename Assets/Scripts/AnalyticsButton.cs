/*
 * Abstract component that holds an inspector-set value of type T, which subclasses fire and
 * update.
 */
using UnityEngine;

public abstract class AnalyticsButton<T> : MonoBehaviour
{
    [SerializeField]
    protected T _event;

    public abstract void Fire();
    public abstract void UpdateParam(T _event);

}
