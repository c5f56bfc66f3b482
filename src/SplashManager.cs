/*
 * Leaves the splash scene after delay seconds or when Escape is pressed, stopping this object's
 * AudioSource before loading nextSceneName.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.InputSystem;

public class SplashManager : MonoBehaviour
{
    public float delay = 9f;
    public string nextSceneName = "Innominate";

    void Start()
    {
        // Invoke finds the method by name, so renaming LoadMenu breaks the timer.
        Invoke("LoadMenu", delay);
    }

    void Update()
    {
        if (Keyboard.current != null && Keyboard.current.escapeKey.wasPressedThisFrame)
        {
            LoadMenu();
        }
    }

    void LoadMenu()
    {
        AudioSource audio = GetComponent<AudioSource>();
        if (audio != null) audio.Stop();

        SceneManager.LoadScene(nextSceneName);
    }
}
