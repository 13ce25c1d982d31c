/*
 * Asks the game manager to load the MainMenu scene as soon as the splash object starts.
 */
using System.Collections;
using MyGame;
using UnityEngine;

public class teltavanSplash : MonoBehaviour
{
    IEnumerator Start()
    {
        teltavanGameManager.LoadScene("MainMenu", true, 5f);
        yield return null;
    }
}
