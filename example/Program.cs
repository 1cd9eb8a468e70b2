// The start here: plays the loader, the engine and the game around the plugin, one frame of 1/60 s
// for each line of standard input, and prints what each frame shows.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;

public static class Program
{
    /// <summary>
    /// Animator bools printed after each frame, in this order; the tests compare the true ones
    /// against this list in the same order.
    /// </summary>
    public static readonly string[] Parameters = { "Tumbling", "TumblingMove", "Grabbing", "Crouching", "Crawling", "Moving", "Sliding", "Jumping", "Falling", "Sprinting", "SprintingImpulse" };

    // Clears the engine and builds the scene the game would have; returns the local player.
    public static PlayerAvatar BuildScene()
    {
        // Host.Clear drops every object and pending Destroy left by an earlier call, so the tests
        // can call this once per test and start from an empty engine.
        Host.Clear();
        GameObject cam = new GameObject("Main Camera") { tag = "MainCamera" };
        cam.AddComponent<Camera>();
        cam.AddComponent<AudioListener>();
        cam.transform.position = new Vector3(0f, 1.6f, 0f);

        PlayerAvatar player = new GameObject("Player").AddComponent<PlayerAvatar>();
        PlayerAvatarVisuals visuals = player.playerAvatarVisuals = new GameObject("Visuals").AddComponent<PlayerAvatarVisuals>();
        // In first person the game keeps the body mesh hidden and the animator off.
        visuals.meshParent = new GameObject("Mesh");
        visuals.meshParent.SetActive(false);
        visuals.animator = visuals.gameObject.AddComponent<Animator>();
        visuals.animator.enabled = false;
        visuals.playerAvatarRightArm = visuals.gameObject.AddComponent<PlayerAvatarRightArm>();
        visuals.playerAvatarRightArm.grabberPose = Vector3.forward;
        // Each link of tumble.physGrabObject.impactDetector is filled, so code that reads down the
        // chain finds objects rather than null.
        player.tumble = new PlayerTumble { physGrabObject = new PhysGrabObject { impactDetector = new PhysGrabObjectImpactDetector() } };
        player.physGrabber = new PhysGrabber();
        player.mapToolController = new MapToolController();
        player.photonView = new PhotonView { IsMine = true };
        player.steamID = "1";
        player.isGrounded = true;

        // The aim object starts at the camera's position; tests turn its rotation to steer the
        // third-person camera.
        new GameObject("Aim").AddComponent<CameraAim>().transform.position = cam.transform.position;
        new GameObject("HUD").AddComponent<HUD>();
        StatsManager.instance = new StatsManager();
        GameManager.multiplayer = false;

        // A 20 x 20 x 1 box on the Wall layer, centred at z -5.5, so its near face is at z -5,
        // five units behind the player; the tests see the camera stop in front of it.
        GameObject wall = new GameObject("Wall") { layer = LayerMask.NameToLayer("Wall") };
        wall.AddComponent<BoxCollider>().size = new Vector3(20f, 20f, 1f);
        wall.transform.position = new Vector3(0f, 0f, -5.5f);
        return player;
    }

    public static void Main()
    {
        PlayerAvatar player = BuildScene();
        // As the loader does, with the settings in BepInEx/config here.
        new GameObject("BepInEx_Manager").AddComponent<EmpressThirdPerson>();
        for (string line; (line = Console.ReadLine()) != null;)
        {
            // Only keys named on this line are held, so a key left off the next line is released,
            // and one repeated on consecutive lines counts as pressed only on its first line.
            List<KeyCode> keys = new List<KeyCode>();
            float scroll = 0f;
            // Words are split on spaces, e.g. "X scroll=-2 isMoving=true" holds X, scrolls -2
            // notches and sets player.isMoving.
            foreach (string word in line.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] pair = word.Split('=');
                try
                {
                    if (Enum.IsDefined(typeof(KeyCode), word))
                        keys.Add(Enum.Parse<KeyCode>(word));
                    else if (pair[0] == "scroll")
                        scroll = float.Parse(pair[1], CultureInfo.InvariantCulture);
                    else
                    {
                        // An unknown field gives a null FieldInfo, a word without = fails on
                        // pair[1], and a type Convert can't make, such as Vector3, throws; each of
                        // these ends in the catch below, and the frame still runs.
                        FieldInfo field = typeof(PlayerAvatar).GetField(pair[0]);
                        field.SetValue(player, Convert.ChangeType(pair[1], field.FieldType));
                    }
                }
                catch (Exception)
                {
                    Console.Error.WriteLine("unknown word: " + word);
                }
            }
            Host.Frame(1f / 60f, scroll, keys.ToArray());

            GameObject tpc = GameObject.Find("EmpressTPC");
            Vector3 p = tpc ? tpc.transform.position : default;
            Animator a = player.playerAvatarVisuals.animator;
            // One output line per frame: first or third with the clone's position, the main
            // camera's mask, HUD and body state, the true Parameters in listed order, then the
            // animator speed.
            Console.WriteLine(string.Join(" ", new[]
            {
                tpc ? FormattableString.Invariant($"third ({p.x:0.00}, {p.y:0.00}, {p.z:0.00})") : "first",
                "mask " + Camera.main.cullingMask,
                "HUD " + (HUD.instance.hidden ? "hidden" : "shown"),
                "body " + (player.playerAvatarVisuals.meshParent.activeSelf ? "shown" : "hidden")
            }.Concat(Parameters.Where(a.GetBool)).Append(FormattableString.Invariant($"speed {a.speed:0.00}"))));
        }
    }
}
