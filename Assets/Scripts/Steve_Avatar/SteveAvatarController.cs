/*
 * Adds nothing to TweenableGroup; it only marks this object as a tweenable group.
 */
using UnityEngine;

public class SteveAvatarController : TweenableGroup, ITweenableGroup {
}
