using UnityEngine;

/// <summary>
/// The log-in choices (key "LoginOptions"): its Facebook, Twitter and E-mail buttons call UIController.OnFacebook, OnTwitter and OnEmail.
/// </summary>
public class LoginOptionsController : SelectableGroup, ITweenableGroup
{
}
