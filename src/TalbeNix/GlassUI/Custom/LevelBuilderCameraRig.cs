/*
 * Moves, orbits and zooms the level builder's camera rig from Input System callbacks.
 * SetupControls, run from Awake, hooks handlers that only store the latest input values, or start
 * and end a rotation. LateUpdate then turns those stored values into movement, rotation and zoom
 * each frame. The rig transform holds position and yaw/pitch, while its first child slides along
 * local z for zoom. zoomLevel ties these together by scaling movement speed and, optionally, the
 * main camera's field of view. While rotating, the rig sets a flag on the placement component so
 * its build indicator stays hidden.
 */
using TalbeNix.GlassUI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace TalbeNix.GlassUI.Custom
{
    public class LevelBuilderCameraRig : MonoBehaviour
    {
        /// <summary>
        /// StartRotation and EndRotation toggle this component's forceDisablePlaceIndicator, so it
        /// must be assigned before any look input arrives.
        /// </summary>
        public LevelBuilderPlacement placement;
        [Header("Tuning")]
        public float planarMovementSpeed;
        public float altitudinalMovementSpeed;
        public float planarXMin;
        public float planarXMax;
        public float planarZMin;
        /// <summary>
        /// Added to LevelBuilder.LevelLength to form the upper z bound, so the allowed range grows
        /// with the level.
        /// </summary>
        public float planarZMaxPlus;
        public float altitudinalMin;
        public float altitudinalMax;
        public float rotationSpeed;
        public float zoomSpeed;
        /// <summary>
        /// zoomMin and zoomMax are child local z values passed to Mathf.Clamp as (zoomMax,
        /// zoomMin), so zoomMax must be the smaller number, e.g. -40 far and -5 near.
        /// </summary>
        public float zoomMin;
        public float zoomMax;
        public bool doFovAdjustment;
        public float fovMin;
        public float fovMax;
        
        private Transform cameraChild;
        private Camera camera;
        private MasterInput controls;
        private Vector2 planarMovement;
        private float altitudinalMovement;
        private bool look;
        private Vector2 lookDirection;
        private float zoom;
        /// <summary>
        /// Child local z after clamping; DoMovement reads it for speed scaling and DoZoom reads it
        /// for field of view.
        /// </summary>
        private float zoomLevel;
        private Vector2 rotationStartMousePosition;
        private Quaternion rotationStartRotation;

        private EventSystem eventSystem;

        #region Setup

        private void Awake()
        {
            // Zoom moves this first child rather than the rig, so the rig needs at least one
            // child.
            cameraChild = transform.GetChild(0);
            camera = Camera.main;
            eventSystem = EventSystem.current;
            // Controls are created here because OnEnable, which runs after Awake, calls Enable on
            // them.
            SetupControls();
        }

        private void OnEnable()
        {
            controls.Enable();
        }

        private void OnDisable()
        {
            controls.Disable();
        }

        private void SetupControls()
        {
            controls = new MasterInput();

            // Planar movement.
            controls.LevelBuilder.PlanarMovement.performed += ctx => planarMovement = ctx.ReadValue<Vector2>();
            controls.LevelBuilder.PlanarMovement.canceled += ctx => planarMovement = Vector2.zero;

            // Altitudinal movement.
            controls.LevelBuilder.AltitudinalMovement.performed += ctx => altitudinalMovement = ctx.ReadValue<float>();
            controls.LevelBuilder.AltitudinalMovement.canceled += ctx => altitudinalMovement = 0;

            // Look.
            controls.LevelBuilder.Look.performed += ctx => StartRotation();
            controls.LevelBuilder.Look.canceled += ctx => EndRotation();

            // Look direction.
            controls.LevelBuilder.LookDirection.performed += ctx => lookDirection = ctx.ReadValue<Vector2>();
            controls.LevelBuilder.LookDirection.canceled += ctx => lookDirection = Vector2.zero;

            // Zoom.
            controls.LevelBuilder.Zoom.performed += ctx => zoom = ctx.ReadValue<Vector2>().y;
            controls.LevelBuilder.Zoom.canceled += ctx => zoom = 0;

            controls.Enable();

            // Seeds zoomLevel from the child's placed position so movement scaling and field of
            // view are right before any scroll input.
            zoomLevel = Mathf.Clamp(cameraChild.localPosition.z, zoomMax, zoomMin);
        }

        #endregion

        #region Control callbacks

        private void LateUpdate()
        {
            DoMovement();
            DoRotation();
            DoZoom();

            // Editor-only green line from the zoomed child to the rig pivot.
            Debug.DrawLine(cameraChild.position, transform.position, Color.green);
        }

        private void DoZoom()
        {
            if (eventSystem.IsPointerOverGameObject())
                return;

            // Only the sign of the scroll value matters: on each frame it stays non-zero, the
            // child steps zoomSpeed * deltaTime along local z and is then clamped.
            if (zoom > 0)
            {
                zoomLevel = Mathf.Clamp(cameraChild.localPosition.z + zoomSpeed * Time.deltaTime, zoomMax, zoomMin);
                cameraChild.localPosition = new Vector3(cameraChild.localPosition.x, cameraChild.localPosition.y, zoomLevel);
            }
            else if (zoom < 0)
            {
                zoomLevel = Mathf.Clamp(cameraChild.localPosition.z - zoomSpeed * Time.deltaTime, zoomMax, zoomMin);
                cameraChild.localPosition = new Vector3(cameraChild.localPosition.x, cameraChild.localPosition.y, zoomLevel);
            }

            if (doFovAdjustment)
                camera.fieldOfView = ((zoomMax - zoomLevel) / (zoomMax - zoomMin)) * (fovMax - fovMin) + fovMin;
        }

        private void StartRotation()
        {
            if (eventSystem.IsPointerOverGameObject())
                return;

            // Hides the placement indicator while orbiting; EndRotation clears the flag again.
            placement.forceDisablePlaceIndicator = true;
            rotationStartMousePosition = Mouse.current.position.ReadValue();
            rotationStartRotation = transform.rotation;

            // Locks the cursor during the drag. The start position and rotation are kept so
            // EndRotation can restore the cursor.
            Cursor.lockState = CursorLockMode.Locked;
            look = true;
        }

        private void EndRotation()
        {
            // A press that began over UI never set look, so its release must not unlock or warp
            // the cursor.
            if (!look)
                return;

            placement.forceDisablePlaceIndicator = false;

            look = false;
            Cursor.lockState = CursorLockMode.None;
            // The cursor is returned to where it was pressed only when the drag produced no
            // rotation at all.
            if (rotationStartRotation == transform.rotation)
                Mouse.current.WarpCursorPosition(rotationStartMousePosition);
        }

        private void DoRotation()
        {
            if (eventSystem.IsPointerOverGameObject())
                return;

            if (look)
            {
                float x = transform.eulerAngles.x;
                float y = transform.eulerAngles.y;

                x -= lookDirection.y * rotationSpeed;
                y += lookDirection.x * rotationSpeed;

                // Euler x comes back in the 0 to 360 range. Downward pitch in 5 to 180 is held to
                // 5 to 85, and values in 180 to 355 are raised to at least 275, so 90 becomes 85
                // and 200 becomes 275. Values within 5 degrees of 0 pass unchanged.
                if (x > 5 && x < 180)
                    x = Mathf.Clamp(x, 5, 85);

                if (x > 180 && x < 355)
                    x = Mathf.Clamp(x, 275, 355);

                transform.rotation = Quaternion.Euler(new Vector3(x, y, 0));
            }
        }

        private void DoMovement()
        {
            // Also skipped while any UI element is selected, so the camera stays put until the
            // selection is cleared.
            if (eventSystem.IsPointerOverGameObject() || eventSystem.currentSelectedGameObject != null)
                return;

            // Moves slower when zoomed in: at zoomLevel equal to zoomMax the factor is 1, and at
            // -10 with zoomMax -40 it is 0.25.
            var scaling = zoomLevel / zoomMax;

            Vector3 movement = Vector3.zero;

            movement.x = planarMovement.x;
            movement.z = planarMovement.y;

            movement *= planarMovementSpeed * scaling * Time.deltaTime;

            // Input is turned into the rig's facing, then y is dropped so planar input never
            // changes height. With the rig pitched, forward input loses length, e.g. to about 0.71
            // of its size at 45 degrees.
            var adjustedMovement = transform.TransformVector(movement);
            adjustedMovement.y = 0;

            var newPosition = transform.position + adjustedMovement;
            newPosition.x = Mathf.Clamp(newPosition.x, planarXMin, planarXMax);
            newPosition.z = Mathf.Clamp(newPosition.z, planarZMin, LevelBuilder.LevelLength + planarZMaxPlus);
            // Height comes only from the altitudinal input, is also scaled by zoom, and is clamped
            // separately from the planar bounds.
            newPosition.y += altitudinalMovement * altitudinalMovementSpeed * scaling * Time.deltaTime;
            newPosition.y = Mathf.Clamp(newPosition.y, altitudinalMin, altitudinalMax);

            transform.position = newPosition;
        }

        #endregion
    }
}
