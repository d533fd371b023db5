using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneSwitcher : MonoBehaviour
{
    void Start()
    {
        // A won level leaves the time scale at 0, which would stall the menu music's wait.
        Time.timeScale = 1f;
        StartCoroutine(DoMenuMusic());
    }

    // Update is called once per frame
    void Update()
    {
        // Return starts scene 1.
        if (Input.GetKeyDown("return"))
        {
            SceneManager.LoadScene(1); 
        }
    }

    public IEnumerator DoMenuMusic()
    {   
        SingletonController.Instance.startFanFare();
        // Menu music starts 8 s after the fanfare.
        yield return new WaitForSeconds(8f);
        SingletonController.Instance.startMenuMusic();
    }
}
