using System;
using System.Collections.Generic;
using UnityEngine;
using JalsaLio;
using Xunit;

public class TweenFrameworkTests
{
    public TweenFrameworkTests()
    {
        // xUnit builds a new instance for every test, so each test starts on a freshly reset
        // engine.
        Engine.Reset();
    }

    static TweenCanvasGroupAlpha Tween(GameObject panel, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(panel.transform);
        // Alpha starts at the tween's "from" value, so reaching 1 shows the tween actually ran.
        go.AddComponent<CanvasGroup>().alpha = 0f;
        var tween = go.AddComponent<TweenCanvasGroupAlpha>();
        Serialized.Set(tween, "from", 0f);
        Serialized.Set(tween, "to", 1f);
        Serialized.Set(tween, "time", 0.5f);
        return tween;
    }

    /// <summary>A panel registered under its key, with two tweens played in this order.</summary>
    static SelectableGroup Panel(string key, out TweenCanvasGroupAlpha first, out TweenCanvasGroupAlpha second)
    {
        var panel = new GameObject(key);
        // Unity defers Awake on an inactive object, so the group sees its key and tweens only once
        // reactivated.
        panel.SetActive(false);
        first = Tween(panel, "First");
        second = Tween(panel, "Second");
        var group = panel.AddComponent<SelectableGroup>();
        Serialized.Set(group, "key", key);
        Serialized.Set(group, "tweenable", new BaseTweenable[] { first, second });
        panel.SetActive(true);
        return group;
    }

    [Fact]
    public void PanelRegistersByKeyAndPlaysItsTweensInOrderThenCallsBack()
    {
        var group = Panel("Panel", out var first, out var second);

        // A lookup made through a different group instance still returns the panel, so
        // registration by key is shared.
        Assert.Same(group, new GameObject("caller").AddComponent<SelectableGroup>().Group<SelectableGroup>("Panel"));

        var firstAlpha = first.GetComponent<CanvasGroup>();
        var secondAlpha = second.GetComponent<CanvasGroup>();
        bool done = false;
        group.PlaySequence(() => done = true);
        Assert.True(Engine.RunUntil(() => firstAlpha.alpha == 1f, 100));
        // When the first tween finishes, the second is still running and the callback has not
        // fired.
        Assert.True(secondAlpha.alpha < 1f);
        Assert.False(done);
        Assert.True(Engine.RunUntil(() => done, 100));
        Assert.Equal(1f, secondAlpha.alpha);

        done = false;
        group.PlaySequenceReverse(() => done = true);
        // Reverse order runs the second tween back to 0 while the first is still above 0.
        Assert.True(Engine.RunUntil(() => secondAlpha.alpha == 0f, 100));
        Assert.True(firstAlpha.alpha > 0f);
        Assert.True(Engine.RunUntil(() => done, 100));
        Assert.Equal(0f, firstAlpha.alpha);
    }

    [Fact]
    public void PlayingAtOnceDropsAnEarlierSequencesChainAndPassesOverEmptySlots()
    {
        var group = Panel("AtOnce", out var first, out var second);
        bool done = false;
        group.PlaySequence(() => done = true);
        Assert.True(Engine.RunUntil(() => done, 100));

        group.PlayAtOnce();
        Engine.Run(20);   // both end together; the first must not start the second again
        Assert.Equal(1f, second.GetComponent<CanvasGroup>().alpha);

        // An empty slot must still let the completion callback fire.
        Serialized.Set(group, "tweenable", new BaseTweenable[] { first, null });
        done = false;
        group.PlayAtOnce(() => done = true);
        Assert.True(Engine.RunUntil(() => done, 100));
    }

    [Fact]
    public void AMediaPickerPlacedInTheSceneOpensTheGallery()
    {
        new GameObject("MediaPicker").AddComponent<Norvivia.Native.MediaPicker>();
        bool answered = false;
        Norvivia.Native.MediaPicker.Instance.OpenImageGallery((string path) => answered = true);
        // The callback is checked without running the engine, so the answer must arrive before the
        // call returns.
        Assert.True(answered);
    }

    /// <summary>
    /// Exposes the protected previous state for the assertion.
    /// </summary>
    public class StateMachine : UIFSM { public int Previous => previousState; }

    [Fact]
    public void AStateMachineReturningToThePreviousStateComesFromTheStateItIsIn()
    {
        var fsm = new GameObject("FSM").AddComponent<StateMachine>();
        fsm.UpdateFSM(0, 1);
        fsm.UpdateFSM(1, 2);
        fsm.ReturnToPrevious();
        Assert.Equal(2, fsm.Previous);
    }

    [Fact]
    public void JSONExtensionFillsModelsByTheirJSONableKeys()
    {
        // The quoted "150" must still become the number 150, and the unknown key is ignored.
        var category = "{\"id\":7,\"category\":\"Love\",\"mocash_to_unlock\":\"150\",\"is_locked\":1,\"image\":\"http://x/love.png\",\"unknown\":3}".JSONToObject<CategoryModel>();
        Assert.Equal(7, category.id);
        Assert.Equal("Love", category.category);
        Assert.Equal(150, category.mocashToUnlock);
        Assert.Equal(1, category.isLocked);
        Assert.Equal("http://x/love.png", category.imageURL);

        var paginate = "{\"total\":31,\"per_page\":10,\"current_page\":2,\"last_page\":4,\"from\":11,\"to\":20}".JSONToObject<Paginate>();
        Assert.Equal(31, paginate.total);
        Assert.Equal(10, paginate.perPage);
        Assert.Equal(2, paginate.currentPage);
        Assert.Equal(4, paginate.lastPage);
        Assert.Equal(11, paginate.from);
    }

    public class Box
    {
        [JSONableField("big")] public long big;
        [JSONableField("list")] public List<Box> list;
        [JSONableField("arr")] public Box[] arr;
        [JSONableField("byName")] public Dictionary<string, Box> byName;
        [JSONableField("tags")] public Dictionary<string, string> tags;
    }

    public class BoxPanel : MonoBehaviour
    {
        [JSONableField("byName")] public Dictionary<string, Box> byName;
    }

    [Fact]
    public void JSONExtensionFillsUnsetListsAndDictionariesAndWritesLongs()
    {
        // 5000000000 is above the int maximum of 2147483647, so it needs the long field to
        // round-trip.
        var box = "{\"big\":5000000000,\"list\":[{\"big\":2}],\"arr\":null,\"tags\":{\"k\":\"v\"},\"byName\":{\"a\":{\"big\":1,\"list\":null,\"arr\":null}}}".JSONToObject<Box>();
        Assert.Equal(2, box.list[0].big);
        Assert.Null(box.arr);
        Assert.Equal(1, box.byName["a"].big);
        Assert.Equal("v", box.tags["k"]);
        Assert.Contains("\"big\":5000000000", box.ObjectToJSON());
        // An unset list is written as an empty array, not null.
        Assert.Contains("\"list\":[]", new Box().ObjectToJSON());

        // Components can only be created through AddComponent, so JSONToMono fills an existing
        // one.
        var panel = new GameObject("BoxPanel").AddComponent<BoxPanel>();
        "{\"byName\":{\"b\":{\"big\":3}}}".JSONToMono(panel);
        Assert.Equal(3, panel.byName["b"].big);
    }
}
