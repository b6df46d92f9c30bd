// Stand-in for the Unity engine: Animator, CanvasGroup, LensFlare and the script attributes.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        /// <summary>Stand-in only: every trigger set, in order.</summary>
        public readonly List<string> triggers = new List<string>();
        /// <summary>Stand-in only: the animation events every clip carries, sent to this GameObject when a clip ends.</summary>
        public List<string> clipEvents = new List<string>();
        /// <summary>Stand-in only: how many frames a clip lasts.</summary>
        public int clipFrames = 5;
        readonly List<int> playing = new List<int>();

        /// <summary>Stand-in only: the last trigger set, or null.</summary>
        public string LastTrigger => triggers.Count == 0 ? null : triggers[triggers.Count - 1];

        public void SetTrigger(string name)
        {
            triggers.Add(name);
            playing.Add(clipFrames);
        }

        // One frame of the clips that play; an ended clip fires its events.
        internal void Tick()
        {
            int ended = 0;
            for (int i = playing.Count - 1; i >= 0; i--)
                if (--playing[i] <= 0) { playing.RemoveAt(i); ended++; }
            for (; ended > 0; ended--)
                foreach (var e in clipEvents.ToArray()) gameObject.SendMessage(e, SendMessageOptions.DontRequireReceiver);
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool blocksRaycasts = true;
        public bool interactable = true;
    }

    public sealed class LensFlare : Behaviour
    {
        public float brightness = 1f;
        public Color color = Color.white;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        public readonly float min, max;
        public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class ContextMenu : Attribute
    {
        public readonly string menuItem;
        public ContextMenu(string itemName) { menuItem = itemName; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) : this(requiredComponent) { m_Type1 = requiredComponent2; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) : this(requiredComponent, requiredComponent2) { m_Type2 = requiredComponent3; }
    }
}
