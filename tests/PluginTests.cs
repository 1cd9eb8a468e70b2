/*
 * Checks the third-person plugin end to end. xUnit builds a new PluginTests for each test, and its
 * constructor points the settings folder at a fresh temporary directory and rebuilds the scene, so
 * no settings file or object carries over. Each test loads EmpressThirdPerson, drives it with Host
 * frames of 0.05 s, and reads back the clone camera named EmpressTPC, the main camera, the HUD,
 * the body mesh and the animator. Press leaves the toggle key released for one frame before
 * holding it, because a key counts as pressed only on its first held frame.
 */
using System.IO;
using System.Linq;
using BepInEx;
using UnityEngine;
using Xunit;

public class PluginTests
{
    private readonly PlayerAvatar player;
    private readonly Animator animator;

    public PluginTests()
    {
        Paths.ConfigPath = Directory.CreateTempSubdirectory().FullName;
        player = Program.BuildScene();
        animator = player.playerAvatarVisuals.animator;
    }

    private static string SettingsFile => Path.Combine(Paths.ConfigPath, "com.empress.thirdperson.cfg");
    private static Transform Clone => GameObject.Find("EmpressTPC").transform;
    private static string Place => System.FormattableString.Invariant($"{Clone.position.x:0.00} {Clone.position.y:0.00} {Clone.position.z:0.00}");
    private bool Body => player.playerAvatarVisuals.meshParent.activeSelf;

    private static void Load() => new GameObject("Plugin").AddComponent<EmpressThirdPerson>();

    // At 0.05 s a frame the camera eases all the way (deltaTime x 20 = 1) and key zoom moves 0.25.
    private static void Frame(params KeyCode[] keys) => Host.Frame(0.05f, 0f, keys);
    private static void Scroll(float notches) => Host.Frame(0.05f, notches);

    private static void Press()
    {
        Frame();
        Frame(KeyCode.X);
    }

    private static void Enter()
    {
        Load();
        Press();
    }

    [Fact]
    public void LoadBindsSettingsAndSurvivesSceneLoads()
    {
        GameObject host = new GameObject("Plugin");
        host.transform.parent = new GameObject("Parent").transform;
        EmpressThirdPerson plugin = host.AddComponent<EmpressThirdPerson>();
        // The plugin must detach from Parent and survive this scene load while the main camera
        // does not, and the settings file then holds each bound default.
        Host.LoadScene();

        Assert.True(plugin == EmpressThirdPerson.Instance && plugin && !Camera.main && host.transform.parent == null);
        Assert.Equal(HideFlags.HideAndDontSave, host.hideFlags);
        Assert.Equal(new[] { "ToggleKey = X", "OffsetX = 0.5", "OffsetY = 1.6", "OffsetZ = 3", "ZoomInKey = KeypadPlus", "ZoomOutKey = KeypadMinus", "ScrollSensitivity = 1", "KeyZoomSpeed = 5" },
            File.ReadAllLines(SettingsFile).Where(l => l.Contains(" = ")));
    }

    [Fact]
    public void ToggleEntersThirdPerson()
    {
        Camera main = Camera.main;
        main.cullingMask = 5;
        main.depth = 2f;
        Enter();

        Camera clone = Clone.gameObject.GetComponent<Camera>();
        // Entering is expected to set the main camera's mask to 0, give its old mask 5 to the
        // clone, and put the clone at depth 12 (from the main camera's 2) with clip planes from
        // 0.05 to 10000.
        Assert.Equal((0, 5, 12f, 0.05f, 10000f), (main.cullingMask, clone.cullingMask, clone.depth, clone.nearClipPlane, clone.farClipPlane));
        Assert.True(HUD.instance.hidden && Body && animator.enabled && !clone.gameObject.GetComponent<AudioListener>());
    }

    [Fact]
    public void ToggleAgainLeavesThirdPerson()
    {
        Enter();
        Press();

        Assert.Equal(-1, Camera.main.cullingMask);
        Assert.False(GameObject.Find("EmpressTPC") || HUD.instance.hidden || Body || animator.enabled);
    }

    [Fact]
    public void CameraEasesBehindThePivotAlongTheAim()
    {
        Load();
        Host.Frame(1f / 60f, 0f, KeyCode.X);
        // At 1/60 s the ease covers a third of the way (1/60 x 20) from the main camera's (0, 1.6,
        // 0) toward (0.5, 1.6, -3): 0.5 / 3 gives 0.17 and -3 / 3 gives -1.
        Assert.Equal("0.17 1.60 -1.00", Place);

        // Aiming along +X puts its right along -Z.
        Transform aim = CameraAim.Instance.transform;
        aim.rotation = new Quaternion { y = 0.7071068f, w = 0.7071068f };
        Frame();
        // The target is right x 0.5 minus forward x 3 at height 1.6: (0, 0, -0.5) + (-3, 0, 0)
        // gives (-3, 1.6, -0.5), which one 0.05 s frame reaches fully.
        Assert.Equal("-3.00 1.60 -0.50", Place);
        Assert.Equal(aim.rotation, Clone.rotation);
    }

    [Fact]
    public void AnimatorFollowsThePlayer()
    {
        player.isMoving = player.isSprinting = player.isCrouching = player.isCrawling = true;
        player.playerAvatarVisuals.playerAvatarRightArm.poseNew = Vector3.forward;
        StatsManager.instance.playerUpgradeSpeed[player.steamID] = 3;
        animator.Play("Sprint");
        Enter();

        // Grabbing follows poseNew matching the grabberPose set by BuildScene, and
        // SprintingImpulse comes with the first sprinting frame.
        Assert.Equal(new[] { "Grabbing", "Crouching", "Crawling", "Moving", "Sprinting", "SprintingImpulse" }, Program.Parameters.Where(animator.GetBool));
        Assert.Equal(1.3f, animator.speed, 0.001f);

        // Once cleared, SprintingImpulse stays off while sprinting goes on and returns only after
        // a frame without sprinting.
        animator.SetBool("SprintingImpulse", false);
        Frame();
        Assert.False(animator.GetBool("SprintingImpulse"));
        player.isSprinting = false;
        Frame();
        player.isSprinting = true;
        Frame();
        Assert.True(animator.GetBool("SprintingImpulse"));
    }

    [Fact]
    public void ToggleActsOncePerPressWithTheKeyFromTheSettingsFile()
    {
        Enter();
        Frame(KeyCode.X);
        Assert.True(GameObject.Find("EmpressTPC"));

        File.WriteAllText(SettingsFile, File.ReadAllText(SettingsFile).Replace("ToggleKey = X", "ToggleKey = G").Replace("OffsetZ = 3", "OffsetZ = 4"));
        // BuildScene clears the old plugin, and the new one reads G and 4 from the file, so X no
        // longer toggles and G puts the camera 4 behind.
        Program.BuildScene();
        Enter();
        Assert.False(GameObject.Find("EmpressTPC"));
        Frame(KeyCode.G);
        Assert.Equal("0.50 1.60 -4.00", Place);
    }

    [Fact]
    public void WheelAndKeysZoomWithinOneToTen()
    {
        Object.Destroy(GameObject.Find("Wall"));
        Enter();
        // Worked zoom: 3 - 1 notch = 2; KeypadMinus adds 5 x 0.05 = 0.25 and KeypadPlus takes it
        // back; 2 - 5 clamps to 1, then +1 gives 2; 2 + 20 clamps to 10, then -1 gives 9.
        Scroll(1f);
        Assert.Equal("0.50 1.60 -2.00", Place);
        Frame(KeyCode.KeypadMinus);
        Assert.Equal("0.50 1.60 -2.25", Place);
        Frame(KeyCode.KeypadPlus);
        Assert.Equal("0.50 1.60 -2.00", Place);
        Scroll(5f);
        Scroll(-1f);
        Assert.Equal("0.50 1.60 -2.00", Place);
        Scroll(-20f);
        Scroll(1f);
        Assert.Equal("0.50 1.60 -9.00", Place);

        Press();
        Press();
        Assert.Equal("0.50 1.60 -3.00", Place);
    }

    [Fact]
    public void OnlyDefaultGroundAndWallCollidersPullTheCameraIn()
    {
        Enter();
        // A distance of 3 + 5 = 8 would put the camera at z -8, but the wall's near face at z -5
        // stops it, leaving it at -4.80.
        Scroll(-5f);
        Assert.Equal("0.50 1.60 -4.80", Place);
        // On the Water layer the wall falls outside the cast mask, so the full -8 returns.
        GameObject.Find("Wall").layer = LayerMask.NameToLayer("Water");
        Frame();
        Assert.Equal("0.50 1.60 -8.00", Place);
    }

    [Fact]
    public void LeavingHidesTheBodyOfAnOwnNonMenuAvatarOnly()
    {
        Load();
        // After leaving, the body stays shown for an avatar that isn't this client's in
        // multiplayer, is hidden for the player's own avatar, and stays shown for a menu avatar.
        GameManager.multiplayer = true;
        player.photonView.IsMine = false;
        Press();
        Press();
        Assert.True(Body);
        player.photonView.IsMine = true;
        Press();
        Press();
        Assert.False(Body);
        GameManager.multiplayer = false;
        player.playerAvatarVisuals.isMenuAvatar = true;
        Press();
        Press();
        Assert.True(Body);
    }

    [Fact]
    public void JumpingWhenRisingFallingWhenNotOnlyWhenFreeInTheAir()
    {
        void Air(bool jumping, bool falling)
        {
            Frame();
            Assert.Equal((jumping, falling), (animator.GetBool("Jumping"), animator.GetBool("Falling")));
        }
        Enter();
        // Being off the ground and rising sets Jumping and clears Moving; being grounded clears
        // both air bools; sinking sets Falling; being grabbed by a player or tumbling with spin
        // clears them, while the spin sets Tumbling and TumblingMove.
        player.isGrounded = false;
        player.isMoving = true;
        player.rbVelocity = Vector3.up;
        Air(true, false);
        Assert.False(animator.GetBool("Moving"));
        player.isGrounded = true;
        Air(false, false);
        player.isGrounded = false;
        player.rbVelocity = new Vector3(0f, -1f, 0f);
        Air(false, true);
        player.physGrabber.grabState = PhysGrabber.GrabState.Player;
        Air(false, false);
        player.physGrabber.grabState = PhysGrabber.GrabState.None;
        player.isTumbling = true;
        player.tumble.physGrabObject.rbAngularVelocity = Vector3.up * 2f;
        Air(false, false);
        Assert.True(animator.GetBool("Tumbling") && animator.GetBool("TumblingMove"));
    }

    [Fact]
    public void SpeedFollowsSprintStateMapToolAndMultiplier()
    {
        animator.Play("Sprint");
        // With the map tool active the speed stays at 1, even in the Sprint state and with a
        // multiplier of 2.
        player.isMoving = player.mapToolController.Active = true;
        Enter();
        Assert.Equal(1f, animator.speed);
        player.playerAvatarVisuals.animationSpeedMultiplier = 2f;
        animator.Play("Walk");
        Frame();
        Assert.Equal(1f, animator.speed);
    }

    [Fact]
    public void MissingCameraHudPlayerAndAimDoNotThrow()
    {
        Enter();
        PlayerAvatar.instance = null;
        Frame();
        PlayerAvatar.instance = player;
        CameraAim.Instance = null;
        Frame();
        PlayerAvatar.instance = null;
        Press();
        Object.Destroy(GameObject.Find("Main Camera"));
        HUD.instance = null;
        Press();
        new GameObject("Camera") { tag = "MainCamera" }.AddComponent<Camera>().cullingMask = 5;
        Press();
        Assert.False(GameObject.Find("EmpressTPC") || Camera.main.cullingMask != 5);
    }
}
