using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// Counts a time span down once a second, telling what is left, then calls back when it runs out.
/// </summary>
public class Timer : IDisposable
{
    private IEnumerator countdown;

    public Timer(TimeSpan timeSpan, Action<TimeSpan> onTick, Action onComplete)
    {
        countdown = Countdown(timeSpan, onTick, onComplete);
        CoroutineSurrogate.StartCoroutine(countdown);
    }

    /// <summary>
    /// Ticks once a second with the time left; a zero or negative span completes without ticking.
    /// 2.5 s ticks 1.5, 0.5, -0.5, then completes.
    /// </summary>
    private IEnumerator Countdown(TimeSpan timeSpan, Action<TimeSpan> onTick, Action onComplete)
    {
        while (timeSpan > TimeSpan.Zero)
        {
            yield return new WaitForSeconds(1f);
            timeSpan = timeSpan.Subtract(TimeSpan.FromSeconds(1));
            onTick(timeSpan);
        }
        onComplete();
    }

    public void Dispose()
    {
        CoroutineSurrogate.StopCoroutine(countdown);
    }
}
