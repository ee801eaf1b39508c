/*
 * Destroys its object in Awake when the running platform's flag is off: Windows and macOS players
 * and the Windows editor use showOnPC, WebGL uses showOnWeb, and Android uses showOnMobile.
 */
using UnityEngine;

public class PlatformDependentActivator : MonoBehaviour
{
    public bool showOnPC;
    public bool showOnWeb;
    public bool showOnMobile;

    private void Awake()
    {
        // Any platform not checked here, such as iOS or the macOS editor, keeps the object
        // whatever the flags say.
        if (
            Application.platform == RuntimePlatform.WindowsPlayer
            || Application.platform == RuntimePlatform.OSXPlayer
            || Application.platform == RuntimePlatform.WindowsEditor
        )
        {
            if (!showOnPC)
            {
                Destroy(gameObject);
            }
        }

        if (Application.platform == RuntimePlatform.WebGLPlayer)
        {
            if (!showOnWeb)
            {
                Destroy(gameObject);
            }
        }

        if (Application.platform == RuntimePlatform.Android)
        {
            if (!showOnMobile)
            {
                Destroy(gameObject);
            }
        }
    }
}
