/*
 * Gathers the Selectable components under the inherited tweenable entries into one array on Awake,
 * unless an array is already set, and then switches all of them between interactable and not at
 * once. Subclasses rely on the virtual EnableObjects and DisableObjects to do this switching.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class SelectableGroup : TweenableGroup ,ISelectableGroup {

    protected Selectable[] selectableObjects;
    /// <summary>
    /// Count that SetInteractble loops over. Only AssignSelectableItems sets it, so an array
    /// assigned through SelectableObjects keeps the count from the last collection, which is zero
    /// if none ran.
    /// </summary>
    protected int objectCount;

    public bool dontDisableOnInit = false;

    #region Interfaces
    public Selectable[] SelectableObjects
    {
        get
        {
            return selectableObjects;
        }

        set
        {
            selectableObjects = value;
        }
    }
    public GameObject _gameObject
    {
        get
        {
            return gameObject;
        }
    }

    #endregion

    public void SetInteractble(bool value)
    {
        for (int i = 0; i < objectCount; i++)
            selectableObjects[i].interactable = value;

    }

    public virtual void EnableObjects()
    {
        SetInteractble(true);
    }
    public virtual void DisableObjects()
    {
        SetInteractble(false);
    }
    /// <summary>
    /// Flattens the children of each non-null tweenable entry, in tweenable order, into one array.
    /// GetComponentsInChildren skips inactive objects, and a Selectable that sits under two entries
    /// is added twice.
    /// </summary>
    public virtual void AssignSelectableItems()
    {
        List<Selectable> selectableList = new List<Selectable>();
        //get all selectables
        foreach (var tween in tweenable)
        {
            if (tween != null)
            {
                //get overall buttons
                var selectables = tween.GetComponentsInChildren<Selectable>();
                if (selectables.Length > 0)
                {
                    for (int i = 0; i < selectables.Length; i++)
                        selectableList.Add(selectables[i]);
                }
            }
        }

        selectableObjects = selectableList.ToArray();

        objectCount = selectableObjects.Length;
    }

    protected override void Awake()
    {
        base.Awake();
        // Collects only when no array was supplied before this point; a supplied array leaves
        // objectCount at zero.
        if (selectableObjects == null)
            AssignSelectableItems();
    }

    protected override void OnCompleteSequence()
    {
        base.OnCompleteSequence();
    }

    protected override void OnStartSequence()
    {
        base.OnStartSequence();
    }

   
  
}
