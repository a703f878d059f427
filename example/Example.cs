// The game's start, playing the Unity engine's part: it holds the scenes as the Unity scenes would (their
// objects, components and field values, with blank sprites for art), opens the scene named by its argument
// (Main when none), runs frames of 1/60 s and feeds the keys read from standard input, one a line:
// "<seconds> <KeyCode>" in game time since the start. It ends a few seconds after the last key and prints
// the open scene, the score and each object on screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;

public static class Example
{
    /// <summary>
    /// Registration order gives the build indexes that SceneManager.LoadScene(int) uses: Main 0,
    /// PlayScene 1, EndingWin 2, EndingBad 3, GridPlayScene 4, GridTestScene 5. A static
    /// constructor runs before Main or Play first touch Example, so tests that call Play get the
    /// scenes too.
    /// </summary>
    static Example()
    {
        Engine.AddScene("Main", () => Title("Main", "Title", "PlayScene"));
        Engine.AddScene("PlayScene", () => PlayScene(false));
        Engine.AddScene("EndingWin", () => Title("EndingWin", "WinImage", "Main"));
        Engine.AddScene("EndingBad", () => Title("EndingBad", "BadImage", "Main"));
        Engine.AddScene("GridPlayScene", () => PlayScene(true));
        Engine.AddScene("GridTestScene", GridTestScene);
    }

    public static void Main(string[] args)
    {
        var keys = new List<(float, KeyCode)>();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // A line counts only as exactly two words: a time in the invariant culture, and a
            // case-sensitive KeyCode name or number, so "1.5 32" presses Space at 1.5 s. Blank
            // lines pass silently, and any other line is reported on standard error.
            if (words.Length == 2 && float.TryParse(words[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float time) && Enum.TryParse(words[1], out KeyCode key))
                keys.Add((time, key));
            else if (words.Length > 0)
                Console.Error.WriteLine($"Not a key press, \"<seconds> <KeyCode>\" ({string.Join(", ", Enum.GetNames(typeof(KeyCode)))}): {line}");
        }
        // Ends 3 s after the latest key, in whatever order the lines came: keys at 3 and 4 s run
        // to 7 s, and with no keys DefaultIfEmpty makes the run last 3 s.
        Play(args.Length > 0 ? args[0] : "Main", keys, keys.Select(k => k.Item1).DefaultIfEmpty(0f).Max() + 3f);

        Console.WriteLine("Scene: " + Engine.sceneName);
        Console.WriteLine("Score: " + (ScoreDisplay.Instance == null ? "-" : ScoreDisplay.Instance.score.ToString()));
        Camera camera = Camera.main;
        foreach (GameObject obj in Engine.Objects.Where(o => o.activeSelf && o.GetComponent<SpriteRenderer>() != null))
        {
            Vector3 p = obj.transform.position;
            // On screen means inside the camera's half extents around the origin, with its own
            // position unused. Size 5 and aspect 1920/1080 give |x| ≤ 8.89 and |y| ≤ 5, so the
            // score slots at (-8, 4.3) print and LaLas at x ±10 do not.
            if (camera == null || Math.Abs(p.x) > camera.orthographicSize * camera.aspect || Math.Abs(p.y) > camera.orthographicSize) continue;
            Console.WriteLine($"{obj.name} {p} {obj.GetComponent<SpriteRenderer>().sprite?.name}");
        }
    }

    // Opens the scene and runs frames until the game time in seconds; each key is down in the first frame at or after its time
    public static void Play(string scene, IEnumerable<(float time, KeyCode key)> keys, float seconds)
    {
        Engine.Open(scene);
        while (Time.time < seconds)
        {
            // Frame sets time to frameCount × deltaTime, so next is the coming frame's time, and a
            // key is down in that frame when its time lies in (Time.time, next]. A key at 0.51 s
            // falls in frame 31, which covers (0.5, 0.5167], and one at 0 s or earlier is never
            // pressed.
            float next = (Time.frameCount + 1) * Time.deltaTime;
            Engine.Frame(keys.Where(k => k.time <= next && k.time > Time.time).Select(k => k.key).ToList());
        }
    }

    static void Title(string sceneName, string image, string nextSceneName)
    {
        new GameObject("Main Camera").AddComponent<Camera>();
        SpriteObject(image, new Vector3(0, 0, 0));
        SceneLoader(sceneName).nextSceneName = nextSceneName;
    }

    // PlayScene with GridManager2, or, in grid mode, with GridManager in its place
    static void PlayScene(bool gridMode)
    {
        // Fields set after AddComponent are in place when the scripts' Awake runs, since Engine
        // holds Awake back until the whole scene is built.
        new GameObject("Main Camera").AddComponent<Camera>();

        MIDIReader reader = new GameObject("MIDIReader").AddComponent<MIDIReader>();
        reader.spawnPath = "spawn.mid";
        reader.tapTempoPath = "tapTempo.mid";
        reader.interactionTempoPath = "interaction.mid";

        SoundManager sound = new GameObject("SoundManager").AddComponent<SoundManager>();
        sound.sfxSource = sound.gameObject.AddComponent<AudioSource>();
        // Clip names are lower case with .wav, so PlaySFX("Correct") prints "Sound: correct.wav".
        sound.sounds = new[] { "Correct", "Invalid" }.Select(name => new Sound { name = name, clip = new AudioClip { name = name.ToLower() + ".wav" } }).ToArray();

        ScoreDisplay score = new GameObject("ScoreDisplay").AddComponent<ScoreDisplay>();
        score.numberSprites = Enumerable.Range(0, 10).Select(i => new Sprite { name = i.ToString() }).ToArray();
        // Three digit slots, at x = -8, -7.4 and -6.8 and y = 4.3.
        score.scoreImages = Enumerable.Range(0, 3).Select(i => SpriteObject("ScoreSlot" + i, new Vector3(-8f + i * 0.6f, 4.3f, 0))).ToArray();

        GameObject bobo = SpriteObject("Bobo", new Vector3(0, 0, 0));
        bobo.AddComponent<AnimationController>().boboAnimator = bobo.AddComponent<Animator>();
        // Made before the branch, so both modes have a scene loader.
        Scenes sceneLoader = SceneLoader("PlayScene");
        if (gridMode)
        {
            GridManager(bobo);
            return;
        }

        GameObject turtle = SpriteObject("Turtle", new Vector3(6f, -3f, 0));
        turtle.AddComponent<Animator>();

        GridManager2 grid = new GameObject("GridManager").AddComponent<GridManager2>();
        (grid.garbagePrefab, grid.coinPrefab, grid.garbageBubblePrefab, grid.coinBubblePrefab) = Prefabs();
        grid.coinInBubbleSprite = new Sprite { name = "CoinInBubble" };
        grid.garageInBubbleSprite = new Sprite { name = "GarbageInBubble" };
        grid.coinBubbleAnimationController = new RuntimeAnimatorController { name = "CoinBubble" };
        grid.garbageBubbleAnimationController = new RuntimeAnimatorController { name = "GarbageBubble" };
        grid.sceneLoader = sceneLoader;
        grid.playerCharacter = bobo;
        grid.turltle = turtle;
        // The LaLas start off screen at x ±10, beyond the 8.89 visible half-width, and their
        // targets at ±6 are on screen.
        grid.toMoveLaLas = new[] { LaLa("LaLa1", -10f, -6f, -3f), LaLa("LaLa2", -10f, -6f, -1.5f) };
        grid.toMoveLaLas2 = new[] { LaLa("LaLa3", 10f, 6f, 1f), LaLa("LaLa4", 10f, 6f, 2.5f) };
    }

    // GridManager driven by GridManagerTest, with no MIDIReader
    static void GridTestScene()
    {
        new GameObject("Main Camera").AddComponent<Camera>();
        new GameObject("GridManagerTest").AddComponent<GridManagerTest>().gridManager = GridManager(null);
    }

    static GridManager GridManager(GameObject player)
    {
        GridManager grid = new GameObject("GridManager").AddComponent<GridManager>();
        (grid.garbagePrefab, grid.coinPrefab, grid.garbageBubblePrefab, grid.coinBubblePrefab) = Prefabs();
        grid.playerCharacter = player;
        return grid;
    }

    static Scenes SceneLoader(string sceneName)
    {
        Scenes loader = new GameObject("SceneLoader").AddComponent<Scenes>();
        // The Animator sits on its own object, so its calls print as "Transition Animator: ...".
        loader.transition = new GameObject("Transition").AddComponent<Animator>();
        loader.sceneName = sceneName;
        return loader;
    }

    static GameObject SpriteObject(string name, Vector3 position)
    {
        var obj = new GameObject(name);
        obj.transform.position = position;
        // The sprite takes the object's name, which Main prints after the position.
        obj.AddComponent<SpriteRenderer>().sprite = new Sprite { name = name };
        return obj;
    }

    // The garbage, coin, garbage bubble and coin bubble prefabs
    static (GameObject, GameObject, GameObject, GameObject) Prefabs()
    {
        return (Prefab("Garbage", "Garbage"), Prefab("Coin", "Coin"), Prefab("GarbageBubble", "Untagged"), Prefab("CoinBubble", "Untagged"));
    }

    static GameObject Prefab(string name, string tag)
    {
        // Engine.Prefab keeps the prefab out of the scene, so it gets no Awake, Update or triggers
        // and is never printed. Clones made by Instantiate are named with "(Clone)" and are in the
        // scene.
        GameObject prefab = Engine.Prefab(name);
        prefab.tag = tag;
        prefab.AddComponent<SpriteRenderer>().sprite = new Sprite { name = name };
        // Collider2D's default radius is 0.5, so two of these touch when their centres are under 1
        // unit apart.
        prefab.AddComponent<Collider2D>();
        return prefab;
    }

    static ToMoveLaLa LaLa(string name, float x, float targetX, float y)
    {
        ToMoveLaLa lala = SpriteObject(name, new Vector3(x, y, 0)).AddComponent<ToMoveLaLa>();
        lala.targetPosition = new Vector3(targetX, y, 0);
        return lala;
    }
}
