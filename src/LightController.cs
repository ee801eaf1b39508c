using UnityEngine;

// Mainly used for the non-static/fixed lighting when the game runs on a slower framerate, we need this to transition
public class LightController : MonoBehaviour
{
    public LightLevel lightLevel;

    public void OnTriggerEnter(Collider other)
    {
        if (!other.CompareTag("Player")) return;
        // Fires on every entry by the player and dereferences EnvironmentManager.Instance.
        EnvironmentManager.Instance.ChangeLightLevel(lightLevel);
    }
}
