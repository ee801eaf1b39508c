/*
 * Waits delay seconds after Start, then loads the scene at build index 1 asynchronously.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SplashTransition : MonoBehaviour
{
    [SerializeField]
    public float delay;

    private void Start()
    {
        Invoke("LoadGameScene", delay);
    }

    private void LoadGameScene()
    {
        SceneManager.LoadSceneAsync(1);
    }
}
