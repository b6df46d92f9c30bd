using UnityEngine;

public class AskLorvezaController : TweenableGroup, ITweenableGroup {
}
