using UnityEngine;

public class CameraRig : MonoBehaviour
{
    public UpdateType updateType;
    public float followSmoothSpeed, swivelSmoothSpeed, otherSmoothSpeed; //favor fixedupdate.
    public float maxSwivelAngle;
    public Transform target;
    public Transform child;
    /// <summary>
    /// The flip check angle tolerance in degrees, since quaternions cannot be compared directly, we convert them to a clamped degrees, 
    /// and compare them. Since we can't check whether they are the same exactly, we just check a tolerance and return that.
    /// </summary>
    public float flipCheckAngleTolerance = 15;
    public bool flipInProgress = false;

    private Vector3 vel;
    private Vector3 childTransformOffset;
    private RotationState flipState;
    private Vector3 rotateTo;
    private RotationState rotateToState;

    void Start()
    {
        // The child's starting local offset, recorded once.
        childTransformOffset = child.localPosition;
    }

    /// <summary>
    /// Flips relative to the target state, not the current rotation, so a second Flip mid-flip
    /// heads back: Normal to Inverted, then back to Normal.
    /// </summary>
    public void Flip()
    {
        // Rotate to translation
        RotationState nextFlipState = RotationState.Normal;
        switch (rotateToState)
        {
            case RotationState.Normal:
                nextFlipState = RotationState.Inverted;
                break;
            case RotationState.Inverted:
                nextFlipState = RotationState.Normal;
                break;
        }
        // Snaps the rig to the previous target first, so an unfinished turn completes instantly
        // before the new one starts.
        Rotate(rotateToState, nextFlipState);
    }

    public void Rotate(RotationState from, RotationState to, bool isFlip = true)
    {
        // Only raises the flag here; DoMovementAndRotation recomputes it on every update.
        if (isFlip) flipInProgress = true;

        // Because we've removed the swiveling effect for the camera, we can safely reset the angle back to what we know it should be.
        switch (from)
        {
            case RotationState.Normal:
                transform.rotation = Quaternion.Euler(0, 0, 0);
                break;
            case RotationState.Inverted:
                // 180 and -180 about z give the same orientation, so snapping here while aiming at
                // -180 adds no extra spin.
                transform.rotation = Quaternion.Euler(0, 0, 180);
                break;
        }

        rotateToState = to;
        switch (to)
        {
            case RotationState.Normal:
                rotateTo = new Vector3(0, 0, 0);
                break;
            case RotationState.Inverted:
                rotateTo = new Vector3(0, 0, -180);
                break;
        }
    }

    void FixedUpdate()
    {
        if (updateType == UpdateType.Fixed)
        {
            DoMovementAndRotation();
        }
    }

    void LateUpdate()
    {
        if (updateType == UpdateType.Late)
        {
            DoMovementAndRotation();
        }
    }

    void Update()
    {
        if (updateType == UpdateType.Regular)
        {
            DoMovementAndRotation();
        }
    }

    /// <summary>
    /// Called from exactly one of the three update loops, chosen by updateType.
    /// </summary>
    private void DoMovementAndRotation()
    {
        // Move to position
        var rotation = rotateTo;
        var childPositionOffset = childTransformOffset;

        // The camera rig follows the player
        transform.position = Vector3.SmoothDamp(transform.position, target.position, ref vel, followSmoothSpeed);

        // The camera's angle is update every fixed frame
        if (GlobalManager.CameraSwivel)
        {
            // Yaw scales with the player's x and is clamped at ±11. E.g. with maxSwivelAngle 10, x
            // = 5.5 gives -5 degrees.
            rotation.y = Mathf.Clamp((target.position.x / 11f) * -maxSwivelAngle, -maxSwivelAngle, maxSwivelAngle);
        }

        // Measured against the target without swivel, so the swivel yaw is subtracted before the
        // tolerance test. E.g. 20 degrees left with 4 of swivel gives 16, which is above 15, so
        // the flip is still in progress.
        var angleTo = Quaternion.Angle(transform.rotation, Quaternion.Euler(rotateTo));

        flipInProgress = Mathf.Abs(angleTo) - Mathf.Abs(rotation.y) > flipCheckAngleTolerance;
        if (rotateToState == RotationState.Inverted)
        {
            childPositionOffset.y *= -1;
        }

        // Slerp by swivelSmoothSpeed times deltaTime approaches the target without ever reaching
        // it exactly, which is why the tolerance check above is needed. Inside FixedUpdate,
        // deltaTime is the fixed step.
        transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.Euler(rotation), swivelSmoothSpeed * Time.deltaTime);
    }

    public enum RotationState
    {
        Normal,
        Inverted
    }

    public enum UpdateType
    {
        Regular,
        Late,
        Fixed
    }
}
