using UnityEngine;

public class ObjectStartupAligner : MonoBehaviour
{
    #region Fields

    public Transform alignTo;
    public Vector3 defaultScale = Vector3.one;

    #endregion

    #region Initiation

    private void Awake()
    {
        // Align the object with the target object's position
        transform.position = alignTo.position;
        transform.localScale = defaultScale;
    }

    #endregion
}
