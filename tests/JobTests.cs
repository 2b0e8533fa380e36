/*
 * Drives the example through Game.Act as a player would, then checks what reached the console, the
 * engine's objects and the saved prefs. The constructor sends standard output into a buffer,
 * silences the error stream where Debug.Log writes, and calls Game.Start; Dispose restores
 * standard output. Heard returns only what was printed since its last call, while Count searches
 * everything printed in the run, startup included. Timing rests on the example's 0.05 s frames, so
 * most tests wait 4 s before their first offence.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using Xunit;

// The engine stand-in's state is static, as the engine's is.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One test a job of the scripts, through the example's scenes and player actions, then the rules
/// that the jobs rest on. Each test starts a new run in scene 0, where the 3 s intro plays first.
/// </summary>
public class JobTests : IDisposable
{
    readonly StringWriter output = new StringWriter();
    readonly TextWriter console = Console.Out;
    /// <summary>
    /// Length of the output already returned by Heard.
    /// </summary>
    int heardUpTo;

    public JobTests()
    {
        Console.SetOut(output);
        Console.SetError(TextWriter.Null);
        Game.Start();
        // Marks the startup output as heard, so a test's first Heard starts after it.
        Heard();
    }

    public void Dispose() => Console.SetOut(console);

    /// <summary>What the player saw and heard since the last call.</summary>
    string Heard()
    {
        var all = output.ToString();
        var news = all.Substring(heardUpTo);
        heardUpTo = all.Length;
        return news;
    }

    /// <summary>
    /// Counts whole lines across the entire run, startup included, ignoring surrounding whitespace.
    /// </summary>
    int Count(string line) => output.ToString().Split('\n').Count(l => l.Trim() == line);

    static void Do(params string[] actions) => actions.ToList().ForEach(Game.Act);

    static T Get<T>(string name) => Game.Find(name).GetComponent<T>();

    /// <summary>Waits, then walks onto a place from a spot with no trigger, so that its trigger fires.</summary>
    static void Offend(string place, float wait = 4) => Do($"wait {wait}", "walk narrator", "walk " + place);

    /// <summary>
    /// Active objects named as the prefabs are. The inactive prefabs drop out, and copies keep the
    /// prefab's name.
    /// </summary>
    static List<string> SpawnedColours() =>
        Engine.objects.Where(o => o.activeSelf && new[] { "red", "blue", "yellow" }.Contains(o.name)).Select(o => o.name).ToList();

    [Fact]
    public void IntroLocksThePlayerUntilItEnds()
    {
        // The first walk is refused without a frame. After 2.9 s (58 frames) the intro still runs,
        // so the second walk is refused too. Six more frames reach 3.2 s, and the walk lands the
        // rig at fillButton's x of -6.
        Do("walk fillButton", "wait 2.9", "walk fillButton");
        Assert.Equal((1, 2), (Count("narrator plays intro"), Count("you can't move yet")));
        Do("wait 0.3", "walk fillButton");
        Assert.Equal(-6, Game.Find("rig").transform.position.x);
    }

    /// <summary>Steps 2 and 3 narrate; step 4 saves the flag and loads the maze.</summary>
    void EscalateToTheMaze(string place, string second, string third, string last, string flag)
    {
        // Each Offend waits 4 s, longer than a 3 s clip, so each step's clip is heard on its own.
        Offend(place);
        Assert.Equal($"narrator plays {second}\n", Heard());
        Offend(place);
        Assert.Equal($"narrator plays {third}\n", Heard());
        Offend(last);
        Assert.Contains("scene 1 loads", Heard());
        Assert.Equal((2, 1), (PlayerPrefs.GetInt("levelOn"), PlayerPrefs.GetInt(flag)));
    }

    [Fact]
    public void WrongSortsEscalateToTheMazeAndSaveTheFlag()
    {
        // Carrying yellow1 into the red tower is the first wrong sort.
        Do("wait 4", "carry yellow1 redTower");
        Assert.Equal("narrator plays sorter1\n", Heard());
        EscalateToTheMaze("sortWrongObject", "sorter2", "sorter3", "sortWrongObject", "hasWrongSort");
        // Only the sorter's flag is saved; the other two stay 0.
        Assert.Equal((0, 0), (PlayerPrefs.GetInt("hasWrongFill"), PlayerPrefs.GetInt("hasWrongCount")));
    }

    [Fact]
    public void WrongFillsAndSpamEscalateToTheMaze()
    {
        // At 4.05 s the first press is right, as the ring test shows. The second press, after
        // walking off and back on, finds the rings just emptied and is wrong.
        Do("wait 4", "walk fillButton", "walk narrator", "walk fillButton");
        Assert.Equal("narrator plays filler1\n", Heard());
        EscalateToTheMaze("fillSpam", "fillerspam2", "filler3", "fillSpam", "hasWrongFill");
    }

    [Fact]
    public void MissedCountsAndSpamEscalateToTheMaze()
    {
        Do("wait 4");
        // A target of 0 would make the empty tray right, so one cube is added to make the count
        // miss.
        if (Get<TextMeshPro>("trayText").text == "0")
            Do("carry yellow1 tray");
        Do("walk trayButton");
        Assert.Equal("narrator plays counter1\n", Heard());
        EscalateToTheMaze("countSpam", "counterspam2", "counter3", "countWrongObject", "hasWrongCount");
    }

    [Fact]
    public void TheHallwayNarratesThreeLevelsThenLoadsTheMaze()
    {
        // Each level waits 4 s so the previous clip has ended.
        Do("wait 4", "walk hall1", "wait 4", "walk hall2", "wait 4", "walk hall3");
        Assert.Contains("narrator plays hallway1\nnarrator plays hallway2\nnarrator plays hallway3\n", Heard());
        Do("wait 4", "walk hall4");
        Assert.Contains("scene 1 loads", Heard());
    }

    [Fact]
    public void TheNextRoomReadsTheSavedLevel()
    {
        // hall4 on its own loads the maze, exitRoom returns to scene 0, and hall4 there then loads
        // scene 2. The intro plays only once in the whole run.
        Do("wait 4", "walk hall4", "walk exitRoom", "walk hall4");
        Assert.Equal(1, Count("narrator plays intro"));
        Assert.Contains("scene 2 loads", Heard());
        Assert.Equal(3, PlayerPrefs.GetInt("levelOn"));
    }

    [Fact]
    public void TowersJudgeByTagAndDestroyWhatEnters()
    {
        int right = 0;
        Get<SortTower>("yellowTower").OnCorrect.AddListener(() => right++);
        Do("wait 4", "carry yellow1 yellowTower");
        Assert.Equal(1, right);
        Assert.DoesNotContain("narrator plays", Heard());
        // A yellow cube in the blue tower is wrong. Both cubes are gone afterwards, destroyed at
        // the end of their frame.
        Do("carry yellow2 blueTower");
        Assert.Contains("narrator plays sorter1", Heard());
        Assert.Equal(1, right);
        Assert.Null(Game.Find("yellow1"));
        Assert.Null(Game.Find("yellow2"));
    }

    [Fact]
    public void TheDispenserSpawnsEveryColourAtItsSpot()
    {
        Do("wait 4");
        // Each round trip is one new entry into the dispenser's trigger, so 40 presses. The 41
        // active cubes expect one more that exists before any press.
        for (int i = 0; i < 40; i++)
            Do("walk dispenser", "walk narrator");
        Assert.Equal(41, SpawnedColours().Count);
        Assert.Equal(new[] { "blue", "red", "yellow" }, SpawnedColours().Distinct().OrderBy(c => c));
        // Every red copy appears at the spawner's spot (4, 1, 0), not at its prefab's position.
        Assert.All(Engine.objects.Where(o => o.activeSelf && o.name == "red"), o => Assert.Equal((4f, 1f, 0f), (o.transform.position.x, o.transform.position.y, o.transform.position.z)));
    }

    [Fact]
    public void TheEndDispenserPutsItsCubeUnderOneScaledHolder()
    {
        SceneManager.LoadScene(9);
        Do("wait 2.5");
        // The object named Gameobject must hang under endHall, have each scale axis between 0.5
        // and 1.5, and hold exactly one child, a cube at x 6.
        var holder = Game.Find("Gameobject").transform;
        Assert.Same(Game.Find("endHall").transform, holder.parent);
        Assert.All(new[] { holder.localScale.x, holder.localScale.y, holder.localScale.z }, s => Assert.InRange(s, 0.5f, 1.5f));
        var cube = Assert.Single(Engine.objects, o => o.transform.parent == holder).transform;
        Assert.Equal(6, cube.position.x);
    }

    [Fact]
    public void RingsFillInTurnAndAPressBeforeAllAreFullIsWrong()
    {
        int wrong = 0;
        Get<FillTowerController>("fillTower").OnWrongFill.AddListener(() => wrong++);
        string Rings() => string.Join(" ", Enumerable.Range(1, 4).Select(i => Get<MeshRenderer>("ring" + i).material.name));
        Do("wait 1.4");
        // After 1.4 s the lower two rings are filled.
        Assert.Equal("green green grey grey", Rings());
        Do("wait 2.6", "walk fillButton");
        // At 4.05 s a press is right and empties every ring.
        Assert.Equal((0, "grey grey grey grey"), (wrong, Rings()));
        Do("wait 1.2");
        Assert.Equal("green green grey grey", Rings());
        // A second press with only two rings filled is wrong and is narrated.
        Do("walk narrator", "walk fillButton");
        Assert.Equal((1, "grey grey grey grey"), (wrong, Rings()));
        Assert.Contains("narrator plays filler1", Heard());
    }

    [Fact]
    public void TheTrayCountsAndPutsTheCubesBack()
    {
        Do("wait 4");
        var text = Get<TextMeshPro>("trayText");
        int target = int.Parse(text.text);
        for (int i = 1; i <= target; i++)
            Do($"carry yellow{i} tray");
        Do("walk trayButton");
        Assert.DoesNotContain("narrator plays", Heard());
        target = int.Parse(text.text);
        Assert.InRange(target, 0, 5);
        // One cube more than the new target, or one fewer when the target is 5, so the count
        // misses either way.
        for (int i = 1; i <= (target == 5 ? 4 : target + 1); i++)
            Do($"carry yellow{i} tray");
        Do("walk narrator", "walk trayButton");
        Assert.Contains("narrator plays counter1", Heard());
        // After the count, every yellow cube is back at its starting place.
        for (int i = 1; i <= 5; i++)
            Assert.Equal((-10f + i, 12f), (Game.Find("yellow" + i).transform.position.x, Game.Find("yellow" + i).transform.position.z));
    }

    [Fact]
    public void OnlyYellowCubesInsideTheTrayBoxCount()
    {
        int misses = 0;
        Get<TrayGameController>("trayGame").OnWrongCount.AddListener(() => misses++);
        Do("wait 4");
        var tray = Game.Find("tray").transform.position;
        for (int i = 1; i <= int.Parse(Get<TextMeshPro>("trayText").text); i++)
            Do($"carry yellow{i} tray");
        // A red copy at the tray's centre and a yellow copy 0.35 to the side must leave a right
        // count unchanged.
        UnityEngine.Object.Instantiate(Game.Find("red"), tray, Quaternion.identity);
        UnityEngine.Object.Instantiate(Game.Find("yellow"), tray + new Vector3(0.35f, 0, 0), Quaternion.identity);
        Do("walk trayButton");
        Assert.Equal(0, misses);
    }

    [Fact]
    public void AButtonPressesOnEveryEntry()
    {
        // Carrying a cube into the dispenser presses it just as the rig does. With the cube that
        // exists from the start, three are active.
        Do("wait 4", "walk dispenser", "walk narrator", "carry yellow1 dispenser");
        Assert.Equal(3, SpawnedColours().Count);
    }

    [Fact]
    public void TriggersFireOnEveryEntryOrOnce()
    {
        int every = 0, once = 0;
        Get<TriggerActivator>("hall1").Action.AddListener(() => every++);
        var hall2 = Get<TriggerActivator>("hall2");
        hall2.StopOnActivate = true;
        hall2.Action.AddListener(() => once++);
        // hall1 fires on both entries. hall2, switched to fire once, fires only on the first.
        Do("wait 4", "walk hall1", "walk narrator", "walk hall1");
        // Two of the rig's colliders enter together, and a once-trigger still fires once.
        Game.Find("rig").AddComponent<Collider>();
        Do("walk hall2", "walk narrator", "walk hall2");
        Assert.Equal((2, 1), (every, once));
    }

    [Fact]
    public void HeightTriggersFireOnlyWithTheHeadAboveTheLedge()
    {
        SceneManager.LoadScene(1);
        int ledge = 0, floor = 0;
        Get<CustomDeactivator>("ledge").Action.AddListener(() => ledge++);
        Get<CustomDeactivator>("floor").Action.AddListener(() => floor++);
        Game.Find("rig").AddComponent<Collider>();
        // With the head 1.6 above the floor trigger, nothing fires.
        Do("walk floor");
        Assert.True(Game.Find("wall").activeSelf);
        // The ledge fires on its first entry and hides the wall; a second entry does not fire it
        // again.
        Do("walk ledge", "walk wall", "walk ledge");
        Assert.Equal((0, 1), (floor, ledge));
        Assert.False(Game.Find("wall").activeSelf);
        // Raising the head 6 more, to 7.6 above the rig, makes the floor trigger fire on the next
        // entry.
        Game.Find("head").transform.position += new Vector3(0, 6, 0);
        Do("walk wall", "walk floor");
        Assert.Equal(1, floor);
    }

    [Fact]
    public void TheTeleporterMovesThePlayerRig()
    {
        SceneManager.LoadScene(1);
        Do("walk teleportButton");
        // The head, 1.6 above the rig, ends 1.6 above the teleporter at (20, 0, 20), so the rig
        // moved there.
        Assert.Equal((20f, 1.6f, 20f), (Game.Find("head").transform.position.x, Game.Find("head").transform.position.y, Game.Find("head").transform.position.z));
    }

    [Fact]
    public void MazeExitsReloadReturnAndWin()
    {
        SceneManager.LoadScene(2);
        // Each exit loads its scene at once, in the same frame as the walk.
        Do("walk exitReload");
        Assert.Contains("scene 2 loads", Heard());
        Do("walk exitRoom");
        Assert.Contains("scene 0 loads", Heard());
        SceneManager.LoadScene(1);
        Do("walk exitWin");
        Assert.Contains("scene 9 loads", Heard());
    }

    [Fact]
    public void TheFirstMusicSurvivesLoadsAndCopiesGo()
    {
        var music = Game.Find("music");
        SceneManager.LoadScene(1);
        SceneManager.LoadScene(0);
        // After two loads exactly one music object remains: the original, still inside its 600 s
        // clip, which has started only once.
        Assert.Same(music, Assert.Single(Engine.objects, o => o.name == "music"));
        Assert.True(music.GetComponent<AudioSource>().isPlaying);
        Assert.Equal(1, Count("music plays music"));
    }

    [Fact]
    public void AtonalsPlayOneClipOfTheirList()
    {
        // Building the room has already played one atonal clip.
        Assert.Matches("atonal plays atonal[123]\n", output.ToString());
        // With 60 random picks, the chance that one of three clips never comes up is about 3 ×
        // (2/3)^60, under one in a billion.
        for (int i = 0; i < 60; i++)
            Get<AtonalController>("atonal").PlayAtonal();
        var clips = Heard().Split('\n', StringSplitOptions.RemoveEmptyEntries).Distinct().OrderBy(c => c);
        Assert.Equal(new[] { "atonal plays atonal1", "atonal plays atonal2", "atonal plays atonal3" }, clips);
    }

    [Fact]
    public void TheEndingLandsThenWipesProgressAfterItsAudio()
    {
        SceneManager.LoadScene(9);
        // The first walk is refused while the ending plays. By 2.5 s the end room has risen to y 0
        // and the end dispenser is active.
        Do("walk endHall", "wait 2.5");
        Assert.Contains("you can't move yet", Heard());
        Assert.Equal(0, Game.Find("endRoom").transform.position.y);
        Assert.True(Game.Find("endDispenser").activeSelf);
        // At 4.55 s, still inside the 5 s ending clip, progress is saved and the text is hidden.
        // This walk succeeds.
        Do("wait 2", "walk endHall");
        Assert.True(PlayerPrefs.HasKey("levelOn"));
        Assert.False(Game.Find("endText").activeSelf);
        // By 5.55 s the clip is over, so progress is wiped and the end text shows.
        Do("wait 1");
        Assert.False(PlayerPrefs.HasKey("levelOn"));
        Assert.True(Game.Find("endText").activeSelf);
        Assert.Equal(6, Game.Find("rig").transform.position.x);
    }

    [Fact]
    public void OffencesInTheDelayOrNarrationAreDroppedAndStepsCountWithoutAClip()
    {
        // The first offence plays sorter1. The second comes 2 s later, inside that 3 s clip, and
        // is dropped.
        Offend("sortWrongObject");
        Offend("sortWrongObject", 2);
        var narrator = Get<StateController>("narrator");
        // Removes all level 2 clips and the sorter's level 3 clip, then adds an ALL entry for
        // level 3.
        narrator.audioTypes.RemoveAll(t => t.level == 2 || t.level == 3 && t.annoyance == StateController.AnnoyanceType.SORTER);
        narrator.audioTypes.Add(new StateController.AudioTypes { audioClip = new AudioClip("any3", 3), annoyance = StateController.AnnoyanceType.ALL, level = 3 });
        // This offence counts as step two although no clip is left to play. The next one, 0.5 s
        // later, is dropped.
        Offend("sortWrongObject", 2);
        Offend("sortWrongObject", 0.5f);
        Assert.Equal("narrator plays sorter1\n", Heard());
        // One second later, step three finds no sorter clip and plays the ALL entry's any3.
        Offend("sortWrongObject", 1);
        Assert.Equal("narrator plays any3\n", Heard());
    }

    [Theory]
    [InlineData("sortWrongObject", "sorter", 15)]
    [InlineData("fillSpam", "fillerspam", 10)]
    [InlineData("countWrongObject", "counter", 15)]
    public void TheWindowClosesAfterNarrationAndTheCountStartsOver(string place, string clip, float window)
    {
        // The second offence comes window - 1 s after the first clip's 3 s and plays level 2. The
        // third comes window + 1 s after that and starts over at level 1: for the sorter, 17 s
        // gives sorter2 and 19 s gives sorter1.
        Offend(place);
        Offend(place, 3 + window - 1);
        Offend(place, 3 + window + 1);
        Assert.Equal($"narrator plays {clip}1\nnarrator plays {clip}2\nnarrator plays {clip}1\n", Heard());
    }

    [Theory]
    [InlineData("hasWrongSort", "sortWrongObject")]
    [InlineData("hasWrongFill", "fillSpam")]
    [InlineData("hasWrongCount", "countWrongObject")]
    public void ASavedFlagLoadsTheMazeOnStepThree(string flag, string place)
    {
        // The flag is saved before the room reloads, so the new room starts with it set.
        PlayerPrefs.SetInt(flag, 1);
        SceneManager.LoadScene(0);
        Offend(place);
        Offend(place);
        Assert.DoesNotContain("scene 1", Heard());
        Offend(place);
        // The third offence loads the maze before anything else is printed.
        Assert.Equal("scene 1 loads", Heard().Split('\n')[0]);
        Assert.Equal(1, PlayerPrefs.GetInt(flag));
    }

    [Fact]
    public void ALowerOrEqualHallwayLevelIsOnlyRecorded()
    {
        Offend("hall2");
        Offend("hall2");
        // An equal level and then a lower one narrate nothing.
        Offend("hall1");
        Assert.Equal("narrator plays hallway2\n", Heard());
        // With level 1 now recorded, hall2 is higher again and narrates at once, with no wait.
        Offend("hall2", 0);
        Assert.Equal("narrator plays hallway2\n", Heard());
    }
}
