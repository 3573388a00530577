/*
 * Loads a scene and calls _onLoaded once; the load completes a frame later, so subscribing after
 * LoadScene still catches it before the handler unsubscribes.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneTool
{
    public static void LoadScene(string _sceneName, Action _onLoaded)
    {
        SceneManager.LoadScene(_sceneName);
        SceneManager.sceneLoaded += OnSceneLoaded;

        void OnSceneLoaded(Scene _scene, LoadSceneMode _mode)
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
            _onLoaded?.Invoke();
        }
    }
}
