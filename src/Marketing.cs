/*
 * Opens fixed external pages (the game site and its social and store pages) through
 * Application.OpenURL, with one parameterless method per page.
 */
using UnityEngine;

public class Marketing : MonoBehaviour
{
    public void OpenSite () {
        Application.OpenURL("http://game-site.example/");
    }

    public void OpenFacebook () {
        Application.OpenURL("https://www.facebook.com/examplegame/");
    }

    public void OpenTwitter () {
        Application.OpenURL("https://twitter.com/ExampleGame");
    }

    public void OpenSteam () {
        Application.OpenURL("https://store.steampowered.com/app/STEAM_APP_ID/Example_Game/");
    }
}
