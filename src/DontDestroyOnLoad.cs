/*
 * Keeps one persistent instance across scene loads: the first copy registers itself in Awake and
 * is marked persistent in Start, while later copies destroy their own object.
 */
using UnityEngine;

public class DontDestroyOnLoad : MonoBehaviour
{
    public static DontDestroyOnLoad Instance;

    #region Initiation

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
        }
    }

    private void Start()
    {
        DontDestroyOnLoad(gameObject);
    }

    #endregion
}
