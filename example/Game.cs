// The engine's part, played by a short console program: builds each scene's objects from the
// scripts in src/ and the stand-ins in stubs/ as the scene files would, runs the frames, and passes
// the player's actions, one a line from standard input: walk NAME, carry NAME PLACE, wait SECONDS,
// look NAME.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using HexabodyVR.PlayerController;
using TMPro;

public static class Game
{
    /// <summary>
    /// Seconds per frame step. A wait of S seconds runs Math.Round(S / Frame) steps, so "wait 2.9"
    /// gives 58 frames and "wait 0.3" gives 6.
    /// </summary>
    public const float Frame = 0.05f;
    /// <summary>
    /// Objects of the scene being built, which Build activates once all are wired. Objects made
    /// with live false are left out and stay inactive.
    /// </summary>
    static List<GameObject> built;

    public static void Main()
    {
        // Start runs before any line is read, so scene 0 exists when the first action arrives.
        // Reading stops at the end of the input stream.
        Start();
        for (string line; (line = Console.ReadLine()) != null;)
            Act(line);
    }

    public static void Start()
    {
        // Reset clears the objects, coroutines, trigger overlaps, saved prefs and time of any
        // earlier run, so each call starts fresh. The hook has to be set before LoadScene, because
        // the load calls it to build scene 0.
        Engine.Reset();
        Engine.BuildScene = Build;
        SceneManager.LoadScene(0);
    }

    /// <summary>The active object of that name, else an inactive one.</summary>
    public static GameObject Find(string name) => Engine.objects.Where(o => o.name == name).OrderBy(o => !o.activeSelf).FirstOrDefault();

    public static void Act(string line)
    {
        // Runs of spaces collapse. The first word picks the action and the second names the
        // target, found by Find, which can return an inactive object or null.
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var target = words.Length > 1 ? Find(words[1]) : null;
        // Every scene that Build makes has an active rig tagged Player, so this lookup finds it
        // whatever the action is.
        var rig = GameObject.FindGameObjectWithTag("Player").GetComponent<HexaBodyPlayer3>();
        if (words.Length == 0) {
        } else if (words[0] == "walk" && target && !rig.canMove) {
            Console.WriteLine("you can't move yet");
        } else if (words[0] == "walk" && target) {
            // The head is the rig's child, so it moves with the rig. One frame then runs so that a
            // trigger the rig now overlaps fires. It fires only if the rig was not already
            // overlapping it, which is why callers walk elsewhere between two entries.
            rig.transform.position = target.transform.position;
            Engine.Step(Frame);
        } else if (words[0] == "carry" && target && words.Length > 2 && Find(words[2])) {
            // Both names must be found. The carried object jumps to the place's position, and a
            // frame runs so the place's trigger sees it.
            target.transform.position = Find(words[2]).transform.position;
            Engine.Step(Frame);
        } else if (words[0] == "wait" && words.Length > 1 && float.TryParse(words[1], out float seconds)) {
            // Seconds that don't parse fall through to can't. Zero or negative seconds run no
            // frames.
            for (int i = 0; i < Math.Round(seconds / Frame); i++)
                Engine.Step(Frame);
        } else if (words[0] == "look" && target) {
            // The material and text parts are printed only when the target has those components.
            var ring = target.GetComponent<MeshRenderer>();
            var text = target.GetComponent<TextMeshPro>();
            Console.WriteLine($"{target.name}: {(target.activeSelf ? "active" : "inactive")} at {target.transform.position}"
                + (ring ? ", " + ring.material.name : "") + (text ? ", text " + text.text : ""));
        } else {
            Console.WriteLine($"can't: {line}");
        }
    }

    static void Build(int index)
    {
        // Each load gets a new list, so objects of an earlier scene are never activated again.
        built = new List<GameObject>();
        // The rig and its head exist in every scene. The rig stands at the origin with a solid
        // unit box collider. The head is the main camera, 1.6 above the rig and parented to it so
        // it follows.
        var rig = Obj("rig", 0, 0, 0, "Player").AddComponent<HexaBodyPlayer3>();
        rig.gameObject.AddComponent<Collider>();
        var head = Obj("head", 0, 1.6f, 0, "MainCamera");
        head.AddComponent<Camera>();
        head.transform.parent = rig.transform;
        // Scene 0 is the room, 9 is the ending, and every other index, such as 1 or 2, is the
        // maze.
        if (index == 0)
            Room(rig);
        else if (index == 9)
            Ending(rig);
        else
            Maze();
        // Activation comes last so that each script's Awake and OnEnable run only after all fields
        // and listeners are wired. They run in the order the objects were made.
        built.ForEach(o => o.SetActive(true));
    }

    static void Room(HexaBodyPlayer3 rig)
    {
        var narrator = Obj("narrator", 0, 3, -10).AddComponent<StateController>();
        // These three fields are not public, so they are written through Set.
        Set(narrator, "audioSource", narrator.gameObject.AddComponent<AudioSource>());
        Set(narrator, "introClip", new AudioClip("intro", 3));
        Set(narrator, "playerController", rig);
        // Each annoyance type except ALL gets clips for levels 1 to 3, or only 1 and 2 when its
        // name ends in SPAM. Clips are named by the lowercased type and the level: SORTER gives
        // sorter1 to sorter3, FILLERSPAM gives fillerspam1 and fillerspam2.
        foreach (StateController.AnnoyanceType type in Enum.GetValues(typeof(StateController.AnnoyanceType)))
            for (int level = 1; type != StateController.AnnoyanceType.ALL && level <= (type.ToString().EndsWith("SPAM") ? 2 : 3); level++)
                narrator.audioTypes.Add(new StateController.AudioTypes { audioClip = new AudioClip(type.ToString().ToLower() + level, 3), annoyance = type, level = level });

        var music = Obj("music", 0, 5, 0);
        // A 600-second clip, so it is still playing at any point of a run here.
        music.AddComponent<AudioSource>().clip = new AudioClip("music", 600);
        music.AddComponent<MusicManager>();
        Atonal();

        // The sorter: a dispenser, and one tower a colour.
        var spawner = Obj("spawner", 4, 1, 0).AddComponent<SortSpawner>();
        // The spawner gets three inactive prefabs, far off at z -50, in the order red, blue,
        // yellow.
        spawner.cubeTypes.AddRange(Prefabs());
        Trigger<ButtonPresser>("dispenser", 4, 0, 2).OnPress.AddListener(spawner.Spawn);
        // The towers stand at x 2, 4 and 6 and each expects the tag Sort plus its colour, so a
        // yellow cube matches only the tower at x 6.
        foreach (var (colour, x) in new[] { ("Red", 2), ("Blue", 4), ("Yellow", 6) }) {
            var tower = Trigger<SortTower>(colour.ToLower() + "Tower", x, 0, 6);
            tower.correctTag = "Sort" + colour;
            tower.OnIncorrect.AddListener(narrator.OnSorter);
        }
        Sensor("sortWrongObject", 8, 6, narrator.OnSorterWrongObject);

        // The filler: four rings, and the button that empties them.
        var filler = Obj("fillTower", -6, 0, 0).AddComponent<FillTowerController>();
        // Ring i sits i units up, so ring1 is the lowest.
        for (int i = 1; i <= 4; i++)
            filler.rings.Add(Obj("ring" + i, -6, i, 0).AddComponent<MeshRenderer>());
        filler.notFilledColor = new Material("grey");
        filler.FilledColor = new Material("green");
        filler.OnWrongFill.AddListener(narrator.OnFiller);
        Trigger<ButtonPresser>("fillButton", -6, 0, 2).OnPress.AddListener(filler.OnPress);
        Sensor("fillSpam", -8, 2, narrator.OnFillerSpam);

        // The counter: a target, five yellow cubes, and the tray that counts them.
        var counter = Obj("trayGame", -6, 2, 10).AddComponent<TrayGameController>();
        counter.text = Obj("trayText", -6, 3, 10).AddComponent<TextMeshPro>();
        for (int i = 1; i <= 5; i++)
            counter.cubes.Add(Cube("yellow" + i, "SortYellow", -10 + i, 12, true));
        counter.OnWrongCount.AddListener(narrator.OnCounter);
        var tray = Obj("tray", -6, 1, 8).AddComponent<TrayChecker>();
        tray._tgc = counter;
        Trigger<ButtonPresser>("trayButton", -6, 0, 6).OnPress.AddListener(tray.OnPress);
        Sensor("countSpam", -8, 6, narrator.OnCounterSpam);
        Sensor("countWrongObject", -10, 6, narrator.OnCounterWrongObject);

        for (int i = 1; i <= 4; i++) {
            // Each pass takes its own copy of the level. A lambda capturing i would see 5 once the
            // loop ended, for every sensor.
            int level = i;
            // Sensors hall1 to hall4 stand 4 apart along z at x 10, and each passes its own level
            // to the narrator.
            Sensor("hall" + i, 10, 4 * i, () => narrator.SetHallway(level));
        }
    }

    static void Maze()
    {
        var maze = Obj("maze", 0, 0, 20).AddComponent<MazeStateLoader>();
        // Three exits, 4 apart along x, each wired to one of the loader's scene changes.
        Trigger<TriggerActivator>("exitRoom", 4, 0, 4).Action.AddListener(maze.ReturnRoom0);
        Trigger<TriggerActivator>("exitWin", 8, 0, 4).Action.AddListener(maze.Win);
        Trigger<TriggerActivator>("exitReload", 12, 0, 4).Action.AddListener(maze.ReloadSameLevel);
        var wall = Obj("wall", 0, 0, 10);
        // The ledge trigger sits 6 up and the floor trigger at ground level. Either one hides the
        // same wall.
        Trigger<CustomDeactivator>("ledge", -4, 6, 4).Action.AddListener(() => wall.SetActive(false));
        Trigger<CustomDeactivator>("floor", -4, 0, 8).Action.AddListener(() => wall.SetActive(false));
        var teleporter = Obj("teleporter", 20, 0, 20).AddComponent<Teleporter>();
        Trigger<ButtonPresser>("teleportButton", -8, 0, 4).OnPress.AddListener(teleporter.TeleportHere);
        Atonal();
    }

    static void Ending(HexaBodyPlayer3 rig)
    {
        var ending = Obj("ending", 0, 2, -4).AddComponent<EndingController>();
        ending.playerController = rig;
        // The end room starts 20 below the ground.
        ending.endRoom = Obj("endRoom", 0, -20, 0);
        var hall = Obj("endHall", 6, 0, 0);
        var shelf = Obj("shelf", 6, 1, 0);
        // Hall, shelf and dispenser form a chain, so moving the hall carries the other two with
        // it.
        shelf.transform.parent = hall.transform;
        // With live false, Build leaves this dispenser, and the end text below, inactive.
        ending.spawnerController = Obj("endDispenser", 6, 1, 0, live: false);
        ending.spawnerController.transform.parent = shelf.transform;
        var spawner = ending.spawnerController.AddComponent<SortSpawner>();
        // isEnd is not public, so it is written through Set.
        Set(spawner, "isEnd", true);
        spawner.cubeTypes.AddRange(Prefabs());
        ending.txt = Obj("endText", 0, 3, 4, live: false);
        ending.audioS = ending.gameObject.AddComponent<AudioSource>();
        ending.audioS.clip = new AudioClip("ending", 5);
        // The 5-second ending clip starts while the scene is being built.
        ending.audioS.Play();
    }

    /// <summary>A new object, inactive until the scene is built, like one read from a scene file.</summary>
    static GameObject Obj(string name, float x, float y, float z, string tag = "Untagged", bool live = true)
    {
        var o = new GameObject(name) { tag = tag };
        // Created inactive so that AddComponent defers Awake and OnEnable until Build activates
        // the object.
        o.SetActive(false);
        o.transform.position = new Vector3(x, y, z);
        if (live)
            built.Add(o);
        return o;
    }

    static T Trigger<T>(string name, float x, float y, float z) where T : MonoBehaviour, new()
    {
        var o = Obj(name, x, y, z);
        // The trigger box is a unit cube centred on the object.
        o.AddComponent<Collider>().isTrigger = true;
        return o.AddComponent<T>();
    }

    /// <summary>A trigger that fires on every entry.</summary>
    static void Sensor(string name, float x, float z, UnityAction action)
    {
        var sensor = Trigger<TriggerActivator>(name, x, 0, z);
        sensor.StopOnActivate = false;
        sensor.Action.AddListener(action);
    }

    static GameObject Cube(string name, string tag, float x, float z, bool live)
    {
        var cube = Obj(name, x, 1, z, tag, live);
        // A cube's box is 0.2 wide, so it meets a unit trigger when its centre lies within 0.5 +
        // 0.1 = 0.6 of the trigger's centre on each axis.
        cube.AddComponent<Collider>().size = Vector3.one * 0.2f;
        return cube;
    }

    /// <summary>Cube prefabs stay inactive; Instantiate makes live copies of them.</summary>
    static IEnumerable<GameObject> Prefabs() => new[] { "Red", "Blue", "Yellow" }.Select(colour => Cube(colour.ToLower(), "Sort" + colour, 0, -50, false));

    static void Atonal()
    {
        var atonal = Obj("atonal", 0, 3, -6);
        atonal.AddComponent<AudioSource>();
        // Three clips, atonal1 to atonal3, each 2 seconds long.
        atonal.AddComponent<AtonalController>().atonals.AddRange(Enumerable.Range(1, 3).Select(i => new AudioClip("atonal" + i, 2)));
    }

    /// <summary>Sets a serialized private field, as the scene file would.</summary>
    static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
}
