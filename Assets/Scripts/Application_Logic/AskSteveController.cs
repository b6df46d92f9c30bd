/*
 * Declares no members of its own; all behaviour comes from TweenableGroup.
 */
using UnityEngine;

public class AskSteveController : TweenableGroup, ITweenableGroup {
}
