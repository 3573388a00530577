/*
 * Loads the main menu scene as soon as this object starts.
 */
using Steamworks;
using UnityEngine;

public class Splash : MonoBehaviour
{
    private void Start()
    {
        SceneLoader.I.LoadScene("1_MainMenu");
    }
}
