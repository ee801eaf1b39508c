/*
 * Copies planeDistance onto the Canvas on the same object when it wakes.
 */
using UnityEngine;

public class RuntimeCanvasPositioner : MonoBehaviour
{
    #region Fields

    public float planeDistance;

    #endregion

    #region Initiation

    private void Awake()
    {
        GetComponent<Canvas>().planeDistance = planeDistance;
    }

    #endregion
}
