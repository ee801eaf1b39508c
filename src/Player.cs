/*
 * Moves a physics body forward at a speed taken from remote-configured velocities and steers it
 * sideways from axis or touch input, with jumping, ladders, slopes and gem pickups. Input
 * callbacks and Update mostly record flags and the touch position, and FixedUpdate turns them into
 * forces and velocity changes, with jumpAxis following the sign of the global Physics.gravity so
 * that steering, jumping and falling flip with it. Leaving the height band or InduceKill runs Die,
 * a CompleteTrigger finishes the level, and both report to whichever desktop or mobile game or
 * tutorial events object is active. Retry waits for the camera flip, then Reset restores the start
 * state.
 */
using System.Collections;
using MoreMountains.NiceVibrations;
using TalbeNix.GlassUI;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class Player : MonoBehaviour
{
    #region Fields

    #region Control Indices

    private Rigidbody rb;
    private float horizontalInput;
    public Camera cam;
    private bool isDead;
    /// <summary>
    /// Unit vector along the y of Physics.gravity: (0,-1,0) under normal gravity and (0,1,0) when
    /// gravity points up; jumps push along its negative and pseudoVerticalDrag acts along it.
    /// </summary>
    private Vector3 jumpAxis;
    /// <summary>
    /// Set from the Jump action's value and polled by FixedUpdate, which jumps while it is true and
    /// canJump allows.
    /// </summary>
    private bool jumpInput;
    /// <summary>
    /// Set by the secondary touch jump when it reports exactly 1; Update calls Jump every frame
    /// while it stays true, and canJump stops repeats.
    /// </summary>
    private bool jump;

    #endregion

    #region Movement Attributes

    /// <summary>
    /// Gems picked up in this attempt; Reset sets it back to zero.
    /// </summary>
    public int gemCount;
    public float sidewaysForce;
    public ForceMode sidewaysForceMode;
    public float sidewaysForce_Mobile;
    public float forwardsForce;
    public ForceMode forwardsForceMode;
    public float forwardsForce_Mobile;
    public ForceMode forwardsForceMode_Mobile;
    public float maxVelocity;
    /// <summary>
    /// Divisor for sideways velocity each physics step while horizontal input is within 0.1 of
    /// zero: 2 halves it every step, 1 leaves it unchanged.
    /// </summary>
    public float dragForce;
    /// <summary>
    /// Scaled by the fixed step and added along jumpAxis each step, so a positive value adds pull
    /// in the direction of gravity.
    /// </summary>
    public float pseudoVerticalDrag;
    public LayerMask explosionMask;
    public float explosionRadius;
    public GameObject explosionParticles;
    public GameObject finishParticles;
    public GameObject fallParticles;
    public GameObject gemParticles;
    /// <summary>
    /// While moving toward gravity, adds gravity times (fallMultiplier - 1) per second, so 2.5
    /// gives a total fall pull of 2.5 times gravity.
    /// </summary>
    public float fallMultiplier;
    public float lowJumpMultiplier;
    public float jumpForce;
    public ForceMode jumpForceMode;
    public float slopeForce;
    public Vector3 slopeForceDirection;
    public ForceMode slopeForceMode;
    public float gravitySwitchCooldown;
    public float lastGravitySwitch;

    #endregion

    #region Misc

    public Generator generator;
    public Image faderImage;
    public CameraRig cameraRig;
    public float particlesLifetime;
    public GameEvents gameEventsDesktop;
    public GameEvents gameEventsMobile;
    public TutorialEvents tutorialEventsDesktop;
    public TutorialEvents tutorialEventsMobile;

    public static int PreviousGemCount;

    #endregion

    #region Controls

    /// <summary>
    /// Index into RemoteConfigManager.Velocities, taken from the integer value of a Speed.
    /// </summary>
    private int currentSpeedIndex;
    private MasterInput controls;
    /// <summary>
    /// Touch steering as a fraction of screen width measured from the centre, about -0.5 to 0.5 and
    /// 0 inside the dead zone; -1 lies outside that range and means no steering.
    /// </summary>
    private float lastTouchPosition;
    private Touchscreen touchscreen;
    /// <summary>
    /// When true, Update stops copying the touch x into lastTouchPosition, so it stays at -1 after
    /// the finger lifts.
    /// </summary>
    private bool overrideTouchPosition;

    #endregion

    #region Hidden

    /// <summary>
    /// Captured in Awake; Reset moves the player back here.
    /// </summary>
    public Vector3 startPosition;
    /// <summary>
    /// Drag and field of view as they were before play, restored by Reset after SlowDown and
    /// ZoomCamera change them.
    /// </summary>
    private float defaultDrag;
    private float defaultFOV;

    /// <summary>
    /// Recomputed before every jump check from the generator, or true when there is none.
    /// </summary>
    private bool jumpingIsEnabled;

    #endregion

    #endregion

    #region Initiation

    private void Awake()
    {
        rb = GetComponent<Rigidbody>();
        startPosition = transform.position;

        defaultDrag = rb.drag;
        defaultFOV = cam.fieldOfView;

        // Sets the Regular speed index and music tempo, so AudioManager.Instance must already
        // exist when this object wakes.
        ChangeSpeed(Speed.Regular, true);

        // The action set is built here and enabled in OnEnable, which Unity runs after Awake, so
        // controls is not null there.
        controls = new MasterInput();
        controls.Player.Movement.performed += ctx =>
        {
            horizontalInput = ctx.ReadValue<float>();
        };

        controls.Player.Jump.performed += ctx =>
        {
            jumpInput = ctx.ReadValue<float>() > 0;
        };

        // The primary touch jump jumps at once inside the input callback instead of waiting for
        // FixedUpdate.
        controls.Player.TouchJumpPrimary.performed += ctx =>
        {
            Jump();
        };

        controls.Player.TouchJumpSecondary.performed += ctx =>
        {
            jump = ctx.ReadValue<float>() == 1;
        };

        controls.Player.TouchMovement.performed += ctx =>
        {
            // The pass-through press performs with 1 when the finger goes down and with 0 when it lifts.
            if (ctx.ReadValue<float>() == 1)
            {
                // Finger down: Update may write the touch x again, and until it does, -1 keeps
                // FixedUpdate from steering.
                overrideTouchPosition = false;
                lastTouchPosition = -1;
            }

            if (ctx.ReadValue<float>() == 0)
            {
                // Finger up: steering stops, and Update can no longer overwrite the -1.
                overrideTouchPosition = true;
                lastTouchPosition = -1;
            }
        };

        // Null when no touchscreen is connected; Update then skips touch reading and FixedUpdate
        // uses the axis input path.
        touchscreen = InputSystem.GetDevice<Touchscreen>();
    }

    private void OnEnable()
    {
        controls.Enable();
    }

    private void OnDisable()
    {
        controls.Disable();
    }

    private void Start()
    {
        // Requests the Inverted-to-Normal rotation as a flip, the same call Reload makes before
        // Reset.
        cameraRig.Rotate(
            CameraRig.RotationState.Inverted,
            CameraRig.RotationState.Normal,
            isFlip: true
        );

        // Same state as Reset: downward gravity of 9.81 so jumpAxis becomes (0,-1,0), regular
        // light level and regular speed. Physics.gravity is global, so this also acts on every
        // other rigidbody in the scene.
        canJump = true;
        Physics.gravity = Vector3.down * 9.81f;
        EnvironmentManager.Instance.ChangeLightLevel(LightLevel.Regular);
        jumpAxis = new Vector3(0, Physics.gravity.y, 0).normalized;
        ChangeSpeed(Speed.Regular, true);
    }

    #endregion

    #region Methods

    public void Retry()
    {
        // Starts the camera flip first; Reload then waits for it to finish before restoring state.
        cameraRig.Flip();
        StartCoroutine(Reload());
    }

    public void FlipCamera()
    {
        cameraRig.Flip();
    }

    private IEnumerator Reload()
    {
        // Polls once a frame until the camera rig reports the flip is done.
        while (cameraRig.flipInProgress)
            yield return null;

        cameraRig.Rotate(
            CameraRig.RotationState.Inverted,
            CameraRig.RotationState.Normal,
            isFlip: true
        );
        Reset();
        // For both the game and tutorial event pairs, the desktop component is used when its
        // object is active, otherwise the mobile one.
        if (gameEventsDesktop != null || gameEventsMobile != null)
        {
            if (gameEventsDesktop.gameObject.activeSelf)
            {
                gameEventsDesktop.PlayMusic();
            }
            else
            {
                gameEventsMobile.PlayMusic();
            }
        }
        if (tutorialEventsDesktop != null || tutorialEventsMobile != null)
        {
            if (tutorialEventsDesktop.gameObject.activeSelf)
            {
                tutorialEventsDesktop.PlayMusic();
            }
            else
            {
                tutorialEventsMobile.PlayMusic();
            }
        }
    }

    private void Reset()
    {
        // Stops this component's coroutines, SlowDown and ZoomCamera among them, so they cannot
        // keep raising drag or field of view after both are restored below.
        StopAllCoroutines();

        if (generator != null)
        {
            // Lets the generator reset its own state first; skipped when none is assigned.
            generator.Reset();
        }

        transform.position = startPosition;
        transform.rotation = Quaternion.identity;

        // Clearing isDead lets the next fall or kill call Die again.
        isDead = false;
        canJump = true;
        gemCount = 0;
        rb.drag = defaultDrag;
        cam.fieldOfView = defaultFOV;

        Physics.gravity = Vector3.down * 9.81f;
        EnvironmentManager.Instance.ChangeLightLevel(LightLevel.Regular);
        jumpAxis = new Vector3(0, Physics.gravity.y, 0).normalized;
        ChangeSpeed(Speed.Regular, true);
    }

    private void Update()
    {
        // Leaving the height band from -1 to 50 counts as falling, which catches a fall in either
        // direction when gravity is inverted; isDead stops Die and the report from repeating every
        // frame while outside.
        if (transform.position.y < -1 || transform.position.y > 50)
        {
            if (!isDead)
            {
                if (GlobalManager.IsConnectedToGooglePlay)
                {
                    // Reports full progress through Unity's Social API and ignores the result
                    // callback.
                    Social.ReportProgress(
                        "YOUR_FALL_ACHIEVEMENT_ID",
                        100,
                        (bool _) => { }
                    );
                    print("Achievement reported!");
                }

                // A fall uses the fall particles with no zoom and no explosion.
                Die(fallParticles, false, false);
            }
        }

        if (touchscreen != null)
        {
            // Read every frame in pixels, even with no finger down; overrideTouchPosition decides
            // whether it is used.
            float x = touchscreen.position.x.ReadValue();

            float clampPosition = 0;
            float clampBox = 0.1f;

            // Pixels.
            float clampedWidth = (Screen.width * clampBox) * 0.5f;
            // The dead zone is the central 10% of the width: on a 1080 px screen clampedWidth is
            // 54 and the bounds are 486 and 594, so x 540 gives 0, x 810 gives 0.25 and x 0 gives
            // -0.5.
            float mid = Screen.width / 2f;
            float leftBound = mid - clampedWidth;
            float rightBound = mid + clampedWidth;

            if (x >= leftBound && x <= rightBound)
            {
                clampPosition = 0;
            }
            else
            {
                // Outside the dead zone the value starts at about 0.05 either side of the zone's
                // edge, not at zero.
                clampPosition = (x / Screen.width) - 0.5f;
            }

            if (!overrideTouchPosition)
            {
                lastTouchPosition = clampPosition;
            }
        }

        // Polled every frame, so a held secondary touch retries the jump as soon as canJump is set
        // again.
        if (jump)
        {
            Jump();
        }

        // Refreshed every frame so that a change of the global gravity made by other code reaches
        // the jump and drag directions.
        jumpAxis = new Vector3(0, Physics.gravity.y, 0).normalized;
    }

    private void Die(GameObject particles, bool zoomOut, bool doExplosion)
    {
        // Only the first death until Reset has any effect.
        if (isDead)
        {
            return;
        }

        isDead = true;
        // Ramps drag so the body comes to a stop; Reset ends the ramp.
        StartCoroutine(SlowDown(3, 6));

        if (GlobalManager.EnableConsoleOutput)
        {
            print("<b><color=#FF5653>Level Failed!</color></b>");
        }

        // Parented to the player so the effect follows it, and destroyed after particlesLifetime
        // seconds.
        GameObject fxObj = Instantiate(
            particles,
            transform.position,
            Quaternion.identity,
            transform
        );

        Destroy(fxObj, particlesLifetime);

        doExplosion = false; /////////////////////// Disable explosion on current gamemode
        if (doExplosion)
        {
            Collider[] effectedObjects = Physics.OverlapSphere(
                transform.position,
                explosionRadius,
                explosionMask
            );

            foreach (Collider col in effectedObjects)
            {
                GameObject child = col.gameObject;
                Rigidbody childRb = col.GetComponent<Rigidbody>();

                if (childRb == null)
                {
                    childRb = child.AddComponent<Rigidbody>();
                }

                childRb.constraints = RigidbodyConstraints.None;
                childRb.AddExplosionForce(2500, transform.position, explosionRadius, 1.0f);
            }
            rb.constraints = RigidbodyConstraints.None;
        }

        if (zoomOut)
        {
            // Widens the field of view to 110 in accelerating steps.
            StartCoroutine(ZoomCamera(1, 110));
        }

        // Tells whichever desktop or mobile events component is active that the level failed.
        if (gameEventsDesktop != null || gameEventsMobile != null)
        {
            if (gameEventsDesktop.gameObject.activeSelf)
            {
                gameEventsDesktop.LevelFailed();
            }
            else
            {
                gameEventsMobile.LevelFailed();
            }
        }
        if (tutorialEventsDesktop != null || tutorialEventsMobile != null)
        {
            if (tutorialEventsDesktop.gameObject.activeSelf)
            {
                tutorialEventsDesktop.LevelFailed();
            }
            else
            {
                tutorialEventsMobile.LevelFailed();
            }
        }
    }

    private void FixedUpdate()
    {
        // Set to -1 when gravity points up, so the same input pushes the opposite way along x and
        // falling is tested on the opposite sign of y velocity.
        int gravityMultiplier = 1;

        if (Physics.gravity.y > 0)
        {
            gravityMultiplier = -1;
        }

        if (touchscreen == null)
        {
            // Keyboard or gamepad path: force scales with the axis value and the global
            // sensitivity, in the configured force mode.
            rb.AddForce(
                Vector3.right
                    * sidewaysForce
                    * gravityMultiplier
                    * horizontalInput
                    * GlobalManager.PlayerSensitivity,
                sidewaysForceMode
            );
        }
        else
        {
            // Touch path, skipped while the -1 sentinel is set, in the default force mode; e.g. an
            // offset of 0.25 at sensitivity 1 gives a force of 312.5 to the right.
            if (lastTouchPosition != -1)
            {
                rb.AddForce(
                    Vector3.right
                        * lastTouchPosition
                        * gravityMultiplier
                        * 1250
                        * GlobalManager.PlayerSensitivity
                );
            }
        }

        // Forward speed is set, not accumulated: z velocity becomes the configured velocity times
        // the fixed step, e.g. 500 at a 0.02 s step gives 10 units per second, whatever collisions
        // or forces did.
        rb.velocity = new Vector3(
            rb.velocity.x,
            rb.velocity.y,
            RemoteConfigManager.Velocities[currentSpeedIndex] * Time.fixedDeltaTime
        );

        // With no steering input, sideways speed is divided by dragForce every step so the body
        // settles on its line.
        if (Mathf.Abs(horizontalInput) <= 0.1f)
        {
            rb.velocity = new Vector3(rb.velocity.x / dragForce, rb.velocity.y, rb.velocity.z);
        }

        // Extra pull toward gravity, applied on every step including on the ground.
        rb.velocity += jumpAxis * pseudoVerticalDrag * Time.fixedDeltaTime;

        // A generator can switch jumping off; with no generator jumping is allowed.
        jumpingIsEnabled = generator == null || generator.jumpingIsEnabled;

        if (jumpingIsEnabled && canJump && jumpInput)
        {
            canJump = false;
            // The force points away from gravity and is scaled by the fixed step; e.g. jumpForce
            // 500 at 0.02 s gives 10 in jumpForceMode.
            rb.AddForce(jumpForce * -jumpAxis * Time.fixedDeltaTime, jumpForceMode);
        }

        // True only while moving toward gravity: negative y velocity normally, positive when
        // inverted. Gravity's y already carries its sign, so the extra pull follows it; e.g. -9.81
        // with fallMultiplier 2 at a 0.02 s step adds about -0.196 per step.
        if (rb.velocity.y * gravityMultiplier < 0)
        {
            rb.velocity +=
                Vector3.up * Physics.gravity.y * (fallMultiplier - 1) * Time.fixedDeltaTime;
        }
    }

    /// <summary>
    /// Cleared by every jump and by slope and ladder contact; only the start of a Ground or
    /// Platform collision, Start or Reset sets it again.
    /// </summary>
    private bool canJump = true;

    /// <summary>
    /// Same gate and force as the FixedUpdate jump, called directly from touch input at any point
    /// in the frame.
    /// </summary>
    private void Jump()
    {
        jumpingIsEnabled = generator == null || generator.jumpingIsEnabled;

        if (jumpingIsEnabled && canJump)
        {
            canJump = false;
            rb.AddForce(jumpForce * -jumpAxis * Time.fixedDeltaTime, jumpForceMode);
        }
    }

    private void OnCollisionEnter(Collision col)
    {
        // A slope blocks jumping and gives a push; since an object has one tag, the Ground or
        // Platform check below cannot re-enable jumping for it.
        if (col.gameObject.CompareTag("Slope"))
        {
            canJump = false;
            rb.AddForce(slopeForceDirection * slopeForce * Time.fixedDeltaTime, slopeForceMode);
        }

        if (!canJump)
        {
            // Re-enabled only when a collision with ground or platform begins, not while resting
            // on it.
            if (col.gameObject.CompareTag("Ground") || col.gameObject.CompareTag("Platform"))
            {
                canJump = true;
            }
        }
    }

    private void OnCollisionStay(Collision col)
    {
        if (col.gameObject.CompareTag("Ladder"))
        {
            // On each physics step on a ladder the body climbs at 10 units per second away from
            // gravity with its own gravity off, and cannot jump.
            canJump = false;
            rb.velocity = new Vector3(rb.velocity.x, 10 * -jumpAxis.y, rb.velocity.z);
            rb.useGravity = false;
        }
    }

    private void OnCollisionExit(Collision col)
    {
        if (col.gameObject.CompareTag("Ladder"))
        {
            // Leaving the ladder drops vertical speed to zero and turns the body's gravity back
            // on.
            rb.velocity = new Vector3(rb.velocity.x, 0, rb.velocity.z);
            rb.useGravity = true;
        }
    }

    private void OnTriggerEnter(Collider col)
    {
        if (col.gameObject.CompareTag("CompleteTrigger"))
        {
            // Completing slows the body to a stop the same way dying does.
            StartCoroutine(SlowDown(3, 6));

            if (GlobalManager.EnableConsoleOutput)
            {
                print("<b><color=#ffd700>Level Complete!</color></b>");
            }

            GameObject fxObj = Instantiate(
                finishParticles,
                transform.position,
                Quaternion.identity,
                transform
            );

            Destroy(fxObj, particlesLifetime);

            // Reports completion to whichever desktop or mobile events component is active.
            if (gameEventsDesktop != null || gameEventsMobile != null)
            {
                if (gameEventsDesktop.gameObject.activeSelf)
                {
                    gameEventsDesktop.LevelCompleted();
                }
                else
                {
                    gameEventsMobile.LevelCompleted();
                }
            }
            if (tutorialEventsDesktop != null || tutorialEventsMobile != null)
            {
                if (tutorialEventsDesktop.gameObject.activeSelf)
                {
                    tutorialEventsDesktop.LevelCompleted();
                }
                else
                {
                    tutorialEventsMobile.LevelCompleted();
                }
            }
        }
        else if (col.gameObject.CompareTag("Gem"))
        {
            // The gem object is destroyed so it is counted once; the pickup particles are not
            // parented to the player.
            gemCount++;
            Destroy(col.gameObject);
            Instantiate(gemParticles, transform.position, Quaternion.identity);
            AudioManager.Instance.PlayGemSFX();
        }
    }

    /// <summary>
    /// Public entry for killing the player from other code: reports its achievement, then dies with
    /// the explosion particles and the camera zoom-out.
    /// </summary>
    public void InduceKill()
    {
        if (GlobalManager.IsConnectedToGooglePlay)
        {
            Social.ReportProgress(
                "YOUR_INDUCED_KILL_ACHIEVEMENT_ID",
                100,
                (bool _) => { }
            );
            print("Achievement reported!");
        }

        Die(explosionParticles, true, true);
    }

    public void ChangeSpeed(Speed speed, bool changeMusicSpeed)
    {
        // The Speed value must index inside RemoteConfigManager.Velocities.
        currentSpeedIndex = (int)speed;

        if (changeMusicSpeed)
        {
            // Tempo is the chosen velocity over the Regular one, e.g. 750 against 500 plays the
            // music at 1.5.
            AudioManager.Instance.SetMusicTempo(
                RemoteConfigManager.Velocities[currentSpeedIndex]
                    / RemoteConfigManager.Velocities[(int)Speed.Regular]
            );
        }
    }

    /// <summary>
    /// Every 0.1 s adds firstDragStep until drag reaches 20, then adds secondDragStep; with 3 and 6
    /// from drag 0 it reaches 21 after seven steps and then climbs by 6. With a positive second
    /// step drag never falls below 20 again, so the second loop runs until Reset stops the
    /// coroutines.
    /// </summary>
    private IEnumerator SlowDown(float firstDragStep, float secondDragStep)
    {
        while (rb.drag < 20)
        {
            rb.drag += firstDragStep;
            yield return new WaitForSeconds(0.1f);
        }

        while (rb.drag >= 20)
        {
            rb.drag += secondDragStep;
            yield return new WaitForSeconds(0.1f);
        }
    }

    /// <summary>
    /// First widens by factor, 2 times factor, 3 times factor and so on until within a tenth of
    /// toFOV, then by factor/50 times a growing count up to toFOV, and finally snaps to exactly
    /// toFOV; from 60 toward 110 with factor 1 it goes 61, 63, 66 up to 96 and 105, then 22 small
    /// steps. If it starts at or above toFOV both loops are skipped. Each wait lasts at least one
    /// frame.
    /// </summary>
    private IEnumerator ZoomCamera(float factor, float toFOV)
    {
        int count = 1;

        while (cam.fieldOfView < toFOV - (toFOV / 10))
        {
            cam.fieldOfView += factor * count;

            count++;
            yield return new WaitForSeconds(0.005f);
        }

        count = 1;

        while (cam.fieldOfView >= toFOV - (toFOV / 10) && cam.fieldOfView < toFOV)
        {
            cam.fieldOfView += (factor / 50) * count;

            count++;
            yield return new WaitForSeconds(0.0001f);
        }

        cam.fieldOfView = toFOV;
    }

    #endregion
}
