/*
 * Selectable group with no behaviour beyond what SelectableGroup provides.
 */
using UnityEngine;

public class ControlSettings : SelectableGroup {



}
