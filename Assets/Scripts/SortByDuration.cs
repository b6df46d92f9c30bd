/*
 * Orders tweeners by Duration ascending, so shorter tweens sort first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SortByDuration : IComparer<iTweenable> {

    public int Compare(iTweenable x, iTweenable y)
    {
        return x.Duration.CompareTo(y.Duration);
    }
}
