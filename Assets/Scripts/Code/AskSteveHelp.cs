/*
 * Keeps the signed-in user's id, username and email for support and opens the FAQ page in the
 * browser. One instance is reached through Manager; its values stay until Logout or the next
 * Login.
 */
using UnityEngine;

/// <summary>
/// The help desk: keeps who is signed in for support and opens the FAQ page.
/// There is no help-desk SDK here.
/// </summary>
public class AskSteveHelp : MonoBehaviour
{
    static AskSteveHelp instance;

    /// <summary>
    /// Public field, so a scene instance can set another address in the Inspector.
    /// </summary>
    public string faqURL = "http://asksteve.example/faq";

    public string userId { get; private set; }
    public string username { get; private set; }
    public string email { get; private set; }

    /// <summary>
    /// Reuses an instance already in the scene. Otherwise it creates one that survives scene loads.
    /// </summary>
    public static AskSteveHelp Manager
    {
        get
        {
            if (!instance)
            {
                instance = (AskSteveHelp)FindObjectOfType(typeof(AskSteveHelp));
            }
            if (!instance)
            {
                instance = new GameObject("AskSteveHelpManager").AddComponent<AskSteveHelp>();
                DontDestroyOnLoad(instance.gameObject);
            }
            return instance;
        }
    }

    public void Login(string id, string username, string email)
    {
        userId = id;
        this.username = username;
        this.email = email;
        // Logs the id and username; the email is stored but not logged.
        NorviviaDebugger.DebugLog("Help desk user: " + id + " " + username, this);
    }

    /// <summary>
    /// Sets all three values to null, so they read null until the next Login.
    /// </summary>
    public void Logout()
    {
        userId = null;
        username = null;
        email = null;
    }

    public void ShowFAQ()
    {
        Application.OpenURL(faqURL);
    }
}
