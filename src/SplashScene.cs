using System.Collections;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;

public class SplashScene : MonoBehaviour
{
    void Start()
    {
        StartCoroutine(WaitForSplash());
    }

    public IEnumerator WaitForSplash()
    {
        // Waits every frame until Unity reports the splash screen done.
        while (!SplashScreen.isFinished)
        {
            yield return null;
        }

        //We want to show one frame of the splash screen
        yield return null;

        // Loads by the build index held in DDOL, so the preload scene must stay at that index in
        // the build settings.
        SceneManager.LoadScene(DDOL.SceneBuildIndex_preload);
    }
}
