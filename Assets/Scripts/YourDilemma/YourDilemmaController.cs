/*
 * Plays the inherited sequence together with the lens flare tweens. The reverse uses a canvas
 * alpha fade whose completion resets the tweeners before calling back. EnableButton highlights one
 * button by reordering siblings so that it draws above the shown dim overlay.
 */
using UnityEngine;
using System;

public class YourDilemmaController : SelectableGroup , ITweenableGroup
{
    [SerializeField]
    TweenCanvasGroupAlpha tweenCanvas;

    public TweenLensColor[] lensFlare;

    public GameObject[] buttons;

    public GameObject dimObject;

    public int buttonIndex = 0;


    public override void PlaySequence(Action actionCallback)
    {
        tweenCanvas.ResetTweener();

        base.PlaySequence(actionCallback);
        foreach (var tween in lensFlare)
            tween.Play();
    }

    public override void PlaySequenceReverse(Action actionCallback)
    {
        tweenCanvas.Play(
            () =>
            {
                ResetTweeners();
                // actionCallback is invoked without a null check, so it must be non-null.
                actionCallback();
            }, "oncomplete");
        foreach (var tween in lensFlare)
            tween.PlayReverse();
    }

    [ContextMenu("EnableButton")]
    public void EnableButton()
    {
        EnableButton(buttonIndex);
    }
    /// <summary>
    /// i must index buttons. For buttons A, B and dim in that order, the loop gives B, A, dim. For
    /// i=0, A moves to dim's index 2 and dim shifts down, giving B, dim, A, so A draws over the
    /// dim.
    /// </summary>
    public void EnableButton(int i)
    {
        dimObject.SetActive(true);

        //set all other buttons as bottom
        for (int x = 0; x < buttons.Length; x++)
            buttons[x].transform.SetAsFirstSibling();

        //set this button to top (above dimObject)
        buttons[i].transform.SetSiblingIndex(dimObject.transform.GetSiblingIndex());
    }
    public void DisableDim()
    {
        dimObject.SetActive(false);
    }
}
