/*
 * Link handlers for the info panel. Each one logs a named analytics custom event with an empty
 * parameter dictionary and then opens a fixed external address with Application.OpenURL. Start and
 * Update are empty.
 */
using UnityEngine;
using UnityEngine.Analytics;
using System.Collections.Generic;

public class MenuInfoPanel : MonoBehaviour
{
    void Start()
    {

    }

    void Update()
    {
        
    }

    public void OnPriletoLinkClicked()
    {
        Analytics.CustomEvent("link.mamaugames.com", new Dictionary<string, object>());
        Application.OpenURL("http://www.studio.example/");
    }

    public void OnTwitterLinkClicked()
    {
        Analytics.CustomEvent("link.twitter", new Dictionary<string, object>());
        Application.OpenURL("https://twitter.com/examplestudio");
    }

    public void On99Clicked()
    {
        Analytics.CustomEvent("link.99problems", new Dictionary<string, object>());
        // This handler opens a market: scheme address, which Android passes to its app store.
        Application.OpenURL("market://details?id=com.example.problems");
    }
}
