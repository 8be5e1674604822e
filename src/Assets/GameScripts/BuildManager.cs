/*
 * Each frame, checks for an F11 press and then loads the scene at build index 0, replacing the
 * current scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class BuildManager : MonoBehaviour
{
   public GameObject WebGLCanvas;
   public GameObject WarningPanel;

    void Awake()
    {
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.F11))
        {
            SceneManager.LoadScene(0);
        }

    }
}
