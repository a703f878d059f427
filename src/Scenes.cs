/*
 * Loads scenes behind an animated transition. Key presses in Update, LoadNextScene or
 * LoadSceneWithName start a coroutine that fires the animator's "Start" trigger, waits
 * transitionTime seconds, then loads the target scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Scenes : MonoBehaviour
{
   public Animator transition;
   public float transitionTime = 1f;

   public string nextSceneName = "";

   public string sceneName = "";

    // Update is called once per frame
    void Update()
    {
        // The sceneName field, not the active scene, decides which key applies; an empty value
        // enables neither key.
        if (sceneName == "Main"){
            if (Input.GetKeyUp(KeyCode.Space))
            {
                LoadSceneWithName("PlayScene");
            }
        }
        if (sceneName == "PlayScene" || sceneName == "EndingWin" || sceneName == "EndingBad"){
            if (Input.GetKeyUp(KeyCode.Escape))
            {
                LoadSceneWithName("Main");
            }
        }
    }
     public void LoadNextScene()
     {
        LoadSceneWithName(nextSceneName);
     }

    public void LoadSceneWithName(string sceneName)
    {
        StartCoroutine(LoadSceneWithNameCoroutine(sceneName));
    }


    IEnumerator LoadSceneWithNameCoroutine(string sceneName)
    {
        transition.SetTrigger("Start");

        // Waiting lets the transition animation play before the scene is replaced.
        yield return new WaitForSeconds(transitionTime);

        SceneManager.LoadScene(sceneName);
    }

    IEnumerator LoadNextScene(int levelIndex)
    {
        transition.SetTrigger("Start");

        yield return new WaitForSeconds(transitionTime);

        SceneManager.LoadScene(levelIndex);
    }

}
