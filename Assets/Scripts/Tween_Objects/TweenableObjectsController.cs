/*
 * Adds no members to SelectableGroup; it only adds the ITweenableGroup interface.
 */
using UnityEngine;

public class TweenableObjectsController : SelectableGroup, ITweenableGroup {
}
