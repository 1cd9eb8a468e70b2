/*
 * Switches the view between the game's own camera and a third-person camera that a persistent
 * plugin object creates and destroys. On entering third person it clones the main camera into a
 * new camera with higher depth, then zeroes the main camera's culling mask so only the clone draws
 * the scene. Leaving restores the saved mask and destroys the clone. While active, Update runs
 * zoom input, camera placement and avatar animation every frame in that order, so placement always
 * uses the zoom clamped that same frame.
 */
using BepInEx;
using UnityEngine;
using BepInEx.Configuration;

[BepInPlugin("com.empress.thirdperson", "Empress Third Person", "1.7.0")]
public class EmpressThirdPerson : BaseUnityPlugin
{
    /// <summary>
    /// Bound in Awake, so these entries are null until Awake has run.
    /// </summary>
    private ConfigEntry<KeyCode> Hotkey;
    private ConfigEntry<float> OffsetX;
    private ConfigEntry<float> OffsetY;
    private ConfigEntry<float> OffsetZ;

    // Zoom Config
    private ConfigEntry<KeyCode> ZoomInKey;
    private ConfigEntry<KeyCode> ZoomOutKey;
    private ConfigEntry<float> ScrollSensitivity;
    private ConfigEntry<float> KeyZoomSpeed;

    private bool isThirdPerson = false;
    private Camera tpcCamera;
    private GameObject tpcObject;
    /// <summary>
    /// Saved on an entry that finds a main camera, and written back on its exit.
    /// </summary>
    private int originalCullingMask;

    // Zoom State
    private float currentZoom = 3f;

    // Animation State
    private bool wasSprinting = false;

    /// <summary>
    /// Set in Awake to the single plugin object that BepInEx creates.
    /// </summary>
    public static EmpressThirdPerson Instance { get; private set; }

    private void Awake()
    {
        Instance = this;
        // DontDestroyOnLoad only works on root objects, so the object is detached first and then
        // survives scene loads, hidden from the hierarchy and never saved.
        gameObject.transform.parent = null;
        gameObject.hideFlags = HideFlags.HideAndDontSave;
        DontDestroyOnLoad(gameObject);

        Hotkey = Config.Bind("General", "ToggleKey", KeyCode.X, "Key to toggle 3rd person mode");
        OffsetX = Config.Bind("Camera", "OffsetX", 0.5f, "Horizontal camera offset");
        OffsetY = Config.Bind("Camera", "OffsetY", 1.6f, "Vertical camera offset");
        OffsetZ = Config.Bind("Camera", "OffsetZ", 3.0f, "Distance behind player");
        
        // Zoom Configs
        ZoomInKey = Config.Bind("Controls", "ZoomInKey", KeyCode.KeypadPlus, "Key to zoom in");
        ZoomOutKey = Config.Bind("Controls", "ZoomOutKey", KeyCode.KeypadMinus, "Key to zoom out");
        ScrollSensitivity = Config.Bind("Controls", "ScrollSensitivity", 1.0f, "Sensitivity of the mouse scroll wheel");
        KeyZoomSpeed = Config.Bind("Controls", "KeyZoomSpeed", 5.0f, "Speed of zooming when using keys");

        // Zoom starts at the configured distance, and every switch into third person resets it
        // again.
        currentZoom = OffsetZ.Value;
    }

    private void Update()
    {
        // GetKeyDown is true only on the frame the key goes down, so holding the key toggles once.
        if (Input.GetKeyDown(Hotkey.Value))
        {
            ToggleThirdPerson();
        }

        if (isThirdPerson)
        {
            HandleZoomInput();
            UpdateCameraPosition();
            UpdateAnimations();
        }
    }

    /// <summary>
    /// Mouse wheel moves the zoom in steps and the keys move it by speed per second, then the
    /// result is always clamped to 1 to 10, whatever OffsetZ is set to.
    /// </summary>
    private void HandleZoomInput()
    {
        // Mouse Scroll
        float scroll = Input.mouseScrollDelta.y;
        if (scroll != 0)
        {
            // Scrolling up, which is positive y, shortens the distance: with sensitivity 1, one
            // notch takes a zoom of 3 to 2.
            currentZoom -= scroll * ScrollSensitivity.Value;
        }

        // Keys
        if (Input.GetKey(ZoomInKey.Value))
        {
            // Scaled by frame time: at speed 5 and 60 fps each frame moves about 0.08, or 5 units
            // per second.
            currentZoom -= KeyZoomSpeed.Value * Time.deltaTime;
        }
        if (Input.GetKey(ZoomOutKey.Value))
        {
            currentZoom += KeyZoomSpeed.Value * Time.deltaTime;
        }

        // Clamp
        currentZoom = Mathf.Clamp(currentZoom, 1f, 10f);
    }

    /// <summary>
    /// Flips the mode, then builds or tears down the camera, HUD and avatar setup for the new
    /// state.
    /// </summary>
    private void ToggleThirdPerson()
    {
        isThirdPerson = !isThirdPerson;

        if (isThirdPerson)
        {
            currentZoom = OffsetZ.Value;

            // Setup Camera
            if (Camera.main)
            {
                Camera mainCam = Camera.main;
                
                // The mask is saved and copied into the clone before the main camera is zeroed;
                // zeroing first would leave the clone rendering nothing.
                originalCullingMask = mainCam.cullingMask;

                // Create TPC Camera
                tpcObject = new GameObject("EmpressTPC");
                tpcCamera = tpcObject.AddComponent<Camera>();
                // CopyFrom also moves the new camera to the main camera's transform, which gives
                // the position easing a start point.
                tpcCamera.CopyFrom(mainCam);
                
                // TPC must be rendered AFTER Main Cam so it draws on top of the empty buffer
                tpcCamera.depth = mainCam.depth + 10;
                
                // Extremely low near clip to allow zooming into walls
                tpcCamera.nearClipPlane = 0.05f; 
                tpcCamera.farClipPlane = 10000f;
                
                // Disable Audio on TPC
                AudioListener l = tpcObject.GetComponent<AudioListener>(); 
                if (l) Destroy(l);

                // Main Cam renders nothing
                mainCam.cullingMask = 0;
            }

            // HUD & Avatar
            if (HUD.instance) HUD.instance.Hide();
            
            // The local character's mesh and animator are turned on so the player can see their
            // own body.
            if (PlayerAvatar.instance && PlayerAvatar.instance.playerAvatarVisuals) 
            {
                PlayerAvatar.instance.playerAvatarVisuals.meshParent.SetActive(true);
                PlayerAvatar.instance.playerAvatarVisuals.animator.enabled = true;
            }
        }
        else
        {
            // Restore Camera
            if (Camera.main && tpcObject)
            {
                Camera.main.cullingMask = originalCullingMask;
            }

            // Destroy takes effect at the end of the frame.
            if (tpcObject) Destroy(tpcObject);

            // Restore HUD & Avatar
            if (HUD.instance) HUD.instance.Show();
            
            if (PlayerAvatar.instance && PlayerAvatar.instance.playerAvatarVisuals) 
            {
                // The mesh and animator are hidden again only for a non-menu avatar that is either
                // in single player or owned by this client.
                if (!PlayerAvatar.instance.playerAvatarVisuals.isMenuAvatar && (!GameManager.Multiplayer() || PlayerAvatar.instance.photonView.IsMine))
                {
                    PlayerAvatar.instance.playerAvatarVisuals.meshParent.SetActive(false);
                    PlayerAvatar.instance.playerAvatarVisuals.animator.enabled = false;
                }
            }
        }
    }

    /// <summary>
    /// Returns early until the avatar, aim object and camera all exist. The pivot sits OffsetY
    /// above the player and OffsetX to the aim's right; the camera goes zoom units straight back
    /// along the aim direction.
    /// </summary>
    private void UpdateCameraPosition()
    {
        if (!PlayerAvatar.instance || !CameraAim.Instance || !tpcObject) return;

        Transform head = CameraAim.Instance.transform;
        Vector3 playerPos = PlayerAvatar.instance.transform.position;
        // Example: player at the origin facing +Z with head.right (1,0,0) gives pivot (0.5, 1.6,
        // 0), and zoom 3 puts the desired position at (0.5, 1.6, -3).
        Vector3 pivot = playerPos + (Vector3.up * OffsetY.Value) + (head.right * OffsetX.Value);

        // Desired Position
        Vector3 desiredPos = pivot - (head.forward * Mathf.Abs(currentZoom));

        // Collision Check
        RaycastHit hit;
        // Linecast tests only the Default, Ground and Wall layers between pivot and camera spot.
        if (Physics.Linecast(pivot, desiredPos, out hit, LayerMask.GetMask("Default", "Ground", "Wall")))
        {
            // Forward points from the camera back toward the pivot, so a wall 2 units behind the
            // pivot puts the camera 1.8 units back.
            desiredPos = hit.point + (head.forward * 0.2f); // Pull back slightly from wall
        }

        // Apply Position & Rotation
        tpcObject.transform.position = Vector3.Lerp(tpcObject.transform.position, desiredPos, Time.deltaTime * 20f);
        // Position eases toward the target by deltaTime × 20 per frame, about a third of the gap
        // at 60 fps; rotation copies the aim directly, with no easing.
        tpcObject.transform.rotation = head.rotation;
    }

    /// <summary>
    /// Sets the avatar animator's parameters each frame from the player's state.
    /// </summary>
    private void UpdateAnimations()
    {
        if (!PlayerAvatar.instance || !PlayerAvatar.instance.playerAvatarVisuals) return;

        PlayerAvatar p = PlayerAvatar.instance;
        PlayerAvatarVisuals v = p.playerAvatarVisuals;
        Animator a = v.animator;

        // 1. TUMBLING (Ragdoll / Knocked down)
        if (p.isTumbling)
        {
            a.SetBool("Tumbling", true);
            // Counts as moving while tumbling if linear speed is over 1 outside a cart, or spin
            // speed is over 1.
            bool isMoving = (p.tumble.physGrabObject.rbVelocity.magnitude > 1f && !p.tumble.physGrabObject.impactDetector.inCart) 
                            || p.tumble.physGrabObject.rbAngularVelocity.magnitude > 1f;
            a.SetBool("TumblingMove", isMoving);
        }
        else
        {
            a.SetBool("Tumbling", false);
            a.SetBool("TumblingMove", false);
        }

        // 2. GRABBING
        if (v.playerAvatarRightArm && v.playerAvatarRightArm.poseNew == v.playerAvatarRightArm.grabberPose)
            a.SetBool("Grabbing", true);
        else
            a.SetBool("Grabbing", false);

        // 3. STANCES
        a.SetBool("Crouching", p.isCrouching || p.isTumbling);
        
        // Crouching and crawling are also forced on while tumbling.
        a.SetBool("Crawling", p.isCrawling || p.isTumbling);

        // 4. MOVEMENT
        bool moving = p.isMoving && p.isGrounded;
        a.SetBool("Moving", moving);
        
        a.SetBool("Sliding", p.isSliding);

        // 5. JUMP & FALL
        bool isGrappling = p.physGrabber.grabState == PhysGrabber.GrabState.Player;
        bool airborne = false;
        
        if (!p.isGrounded && !isGrappling && !p.isTumbling)
        {
            if (p.rbVelocity.y > 0f)
            {
                a.SetBool("Jumping", true);
                a.SetBool("Falling", false);
                airborne = true;
            }
            else
            {
                a.SetBool("Jumping", false);
                a.SetBool("Falling", true);
            }
        }
        else
        {
            a.SetBool("Jumping", false);
            a.SetBool("Falling", false);
        }

        // 6. SPRINTING
        if (p.isSprinting && !airborne && !p.isTumbling && !p.isSliding)
        {
            // wasSprinting makes SprintingImpulse fire once when a sprint starts; it clears
            // whenever the sprint conditions fail.
            if (!wasSprinting)
            {
                a.SetTrigger("SprintingImpulse");
                wasSprinting = true;
            }
            a.SetBool("Sprinting", true);
        }
        else
        {
            a.SetBool("Sprinting", false);
            wasSprinting = false;
        }

        // 7. SPEED
        float speed = 1f;
        // Sprint playback speeds up by 0.1 per speed upgrade: 3 upgrades give 1.3. Moving with the
        // map tool active halves speed to 0.5, and the result is scaled by the visuals'
        // multiplier.
        if (a.GetCurrentAnimatorStateInfo(0).IsName("Sprint"))
        {
            // Players without an upgrade entry keep speed 1.
            if (StatsManager.instance.playerUpgradeSpeed.ContainsKey(p.steamID))
            {
                speed = 1f + StatsManager.instance.playerUpgradeSpeed[p.steamID] * 0.1f;
            }
        }
        else if (p.isMoving && p.mapToolController.Active)
        {
            speed = 0.5f;
        }
        
        a.speed = speed * v.animationSpeedMultiplier;
    }
}
