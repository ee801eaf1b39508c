/*
 * Records the player's path during an editor preview: TryStartTrack, also run at Start, clears the
 * list and samples the position every recordGap seconds, adding a point only when the player
 * moved; FinishTrack stops sampling and publishes the points in the static LatestPositions.
 * Outside a preview, starting sets LatestPositions to null and finishing does nothing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayerTracker : MonoBehaviour
{
    #region Fields

    List<Vector3> positions = new List<Vector3>();
    public static Vector3[] LatestPositions;
    public float recordGap;
    /// <summary>
    /// Starts at zero and is not cleared on restart, so a first sample equal to it is skipped.
    /// </summary>
    Vector3 lastPosition = Vector3.zero;

    #endregion

    #region Initiation

    public void Start()
    {
        TryStartTrack();
    }

    #endregion

    #region Methods

    public void TryStartTrack()
    {
        if (Generator.IsEditorPreview)
        {
            positions.Clear();
            print("Starting track...");
            StartCoroutine(RecordPositions());
        }
        else
        {
            LatestPositions = null;
            return;
        }
    }

    private IEnumerator RecordPositions()
    {
        while (true)
        {
            if (transform.position != lastPosition)
            {
                positions.Add(transform.position);
                lastPosition = transform.position;
            }

            yield return new WaitForSeconds(recordGap);
        }
    }

    public void FinishTrack()
    {
        if (!Generator.IsEditorPreview)
        {
            return;
        }

        StopAllCoroutines();

        print(string.Format("Finishing track of {0} points.", positions.Count));

        LatestPositions = positions.ToArray();
        positions.Clear();
    }

    #endregion
}
