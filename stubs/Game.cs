// Stands in for the game's own classes that the plugin reads: only those members, as plain fields.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Game state sits in plain fields; HUD, PlayerAvatar and CameraAim set their static instance in
/// Awake.
/// </summary>
public class HUD : MonoBehaviour
{
    public static HUD instance;
    public bool hidden;

    private void Awake() => instance = this;

    public void Hide() => hidden = true;
    public void Show() => hidden = false;
}

public class PlayerAvatar : MonoBehaviour
{
    public static PlayerAvatar instance;
    public PlayerAvatarVisuals playerAvatarVisuals;
    public PhotonView photonView;
    public PlayerTumble tumble;
    public PhysGrabber physGrabber;
    public MapToolController mapToolController;
    public bool isTumbling, isCrouching, isCrawling, isMoving, isGrounded, isSliding, isSprinting;
    public Vector3 rbVelocity;
    public string steamID;

    private void Awake() => instance = this;
}

public class PlayerAvatarVisuals : MonoBehaviour
{
    public GameObject meshParent;
    public Animator animator;
    public bool isMenuAvatar;
    public PlayerAvatarRightArm playerAvatarRightArm;
    public float animationSpeedMultiplier = 1f;
}

public class PlayerAvatarRightArm : MonoBehaviour
{
    public Vector3 poseNew, grabberPose;
}

public class PlayerTumble
{
    public PhysGrabObject physGrabObject;
}

public class PhysGrabObject
{
    public Vector3 rbVelocity, rbAngularVelocity;
    public PhysGrabObjectImpactDetector impactDetector;
}

public class PhysGrabObjectImpactDetector
{
    public bool inCart;
}

public class PhysGrabber
{
    public enum GrabState
    {
        None,
        Player
    }

    public GrabState grabState;
}

public class PhotonView
{
    /// <summary>
    /// Photon's IsMine is a read-only property derived from ownership; this stub field stays false
    /// unless set.
    /// </summary>
    public bool IsMine;
}

public class MapToolController
{
    public bool Active;
}

public class CameraAim : MonoBehaviour
{
    public static CameraAim Instance;

    private void Awake() => Instance = this;
}

public class GameManager
{
    public static bool multiplayer;

    public static bool Multiplayer() => multiplayer;
}

public class StatsManager
{
    public static StatsManager instance;
    public Dictionary<string, int> playerUpgradeSpeed = new Dictionary<string, int>();
}
