// The example does the editor's part: it builds the game's three scenes from the game's own
// components, as loading a scene does, and runs frames from typed keys.
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;
using UnityEngine.SceneManagement;
using UnityEngine.Tilemaps;
using UnityEngine.UI;

/// <summary>
/// Stands in for the editor and the player loop. Build makes each scene's objects from code, and
/// the public static fields keep the latest level's objects for Status and the tests. Building the
/// menu returns before these fields are set, so they keep the previous level's objects.
/// </summary>
public static class Game
{
    // One maze serves both levels; the top row is y = 9, the left column x = -8. # wall,
    // . pellet, o powerup, - the pen door, P the player, G the ghosts, and in level 2 only
    // B boots, T torch, K key. The level 2 exit is (-4, 8), under the wall (-4, 9).
    static readonly string[] maze =
    {
        "############",
        "#       K  #",
        "# ######## #",
        "# ######## #",
        "# ######## #",
        "#          #",
        "# ######## #",
        "# ######## #",
        "# ######## #",
        "#B....P...T#",
        "#.##o##o##.#",
        "#..........#",
        "#.########.#",
        "#.##  G ##.#",
        "#.####-###.#",
        "#..........#",
        "############",
    };
    /// <summary>
    /// Each name must match an AudioSource field of SingletonController, because Build hands the
    /// sources over by name through Set, which throws MissingFieldException for an unknown name.
    /// </summary>
    static readonly string[] sounds =
        { "fanFare", "menuMusic", "footstep", "wakaNoise", "winNoise", "swipe", "playerDeath", "playerLoss", "sirens", "whoosh" };
    static readonly string[] ghostNames = { "Blinky", "Pinky", "Inky", "Clyde" };
    /// <summary>
    /// Indexed like ghostNames. Each point lies outside the walls beside one corner; for example,
    /// Pinky's (-9, 10) is past the top-left corner.
    /// </summary>
    static readonly Vector2[] scatterTargets = { new Vector2(4, 10), new Vector2(-9, 10), new Vector2(4, -8), new Vector2(-9, -8) };

    public static int scene;
    public static PlayerController player;
    public static TextMeshProUGUI scoreText, livesText, incscoreText;
    public static Tilemap walls, pellets, powerups;
    public static Image itemImage;
    public static Light2D light;
    public static EnemyController[] ghosts;

    static void Main(string[] args)
    {
        // Load only marks the scene as pending, and the scene is built at the start of the first
        // frame, so nothing exists until an input line runs a frame. Without an argument, scene 0,
        // the menu, loads.
        Load(args.Length > 0 ? int.Parse(args[0]) : 0);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // Each line holds a key name, matched without regard to case, and a frame count, as in
            // "D 50". A line with no count throws IndexOutOfRangeException.
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) continue;
            Run(Enum.Parse<KeyCode>(words[0], true), int.Parse(words[1]));
            Console.WriteLine(Status());
        }
    }

    public static void Load(int index)
    {
        // The builder must be in place before the load, because the next Frame calls it with the
        // index.
        SceneManager.builder = Build;
        SceneManager.LoadScene(index);
    }

    /// <summary>Holds the key for the given number of frames, then lets it go.</summary>
    public static void Run(KeyCode key, int frames)
    {
        // The key counts as pressed only in the first frame, and only if it was not already held.
        // The closing Set() releases every key, so two runs of the same key in a row each begin
        // with a fresh press.
        Input.Set(key);
        for (int i = 0; i < frames; i++) Engine.Frame();
        Input.Set();
    }

    public static string Status()
    {
        if (scene == 0) return "scene 0";
        return $"scene {scene} | player {At(player)} | score {scoreText.text} | {livesText.text} | item {player.currItem} | "
            + string.Join(" ", ghosts.Select(g => g.ghostName + " " + At(g)));
    }

    static string At(Component c) => $"({c.transform.position.x:0.##}, {c.transform.position.y:0.##})";

    static T Add<T>(string name, string tag = "Untagged", float x = 0, float y = 0) where T : Component, new()
    {
        var o = new GameObject(name) { tag = tag };
        o.transform.position = new Vector3(x, y, 0);
        return o.AddComponent<T>();
    }

    static Tilemap Map(string name, string tag, bool solid)
    {
        var map = Add<Tilemap>(name, tag);
        // Walls are solid so that rays can hit them. Pellets and powerups are triggers: rays pass
        // over them, but overlaps with them are still reported.
        map.gameObject.AddComponent<Collider2D>().isTrigger = !solid;
        return map;
    }

    static void Build(int index)
    {
        scene = index;
        var flow = Add<SingletonController>("flow");
        foreach (var sound in sounds) flow.Set(sound, Add<AudioSource>(sound));
        if (index == 0)
        {
            Add<SceneSwitcher>("menu");
            return;
        }

        bool level1 = index == 1;
        walls = Map("walls", "Wall", true);
        walls.gameObject.layer = LayerMask.NameToLayer("Wall");
        pellets = Map("pellets", "Pellets", false);
        powerups = Map("powerups", "Powerup", false);
        // The three tiles are told apart by identity, and the same pellet and powerup instances
        // are handed to the player below.
        TileBase wall = new TileBase(), pellet = new TileBase(), powerup = new TileBase();
        Vector2 start = default, pen = default;
        for (int row = 0; row < maze.Length; row++)
        {
            for (int column = 0; column < maze[row].Length; column++)
            {
                // The cell is the tile's lower-left corner and (x, y) is its centre. For example,
                // P at row 9, column 6 is cell (-2, 0) with centre (-1.5, 0.5), and G at row 13,
                // column 6 puts the pen at (-1.5, -3.5).
                var cell = new Vector3Int(column - 8, 9 - row, 0);
                float x = cell.x + 0.5f, y = cell.y + 0.5f;
                char c = maze[row][column];
                if (c == '#') walls.SetTile(cell, wall);
                else if (c == '.') pellets.SetTile(cell, pellet);
                else if (c == 'o') powerups.SetTile(cell, powerup);
                // The door stops the player, but is not on the "Wall" layer that the ghosts see.
                else if (c == '-') Add<Collider2D>("door", "Wall", x, y);
                else if (c == 'P') start = new Vector2(x, y);
                else if (c == 'G') pen = new Vector2(x, y);
                else if (!level1 && "BTK".Contains(c))
                {
                    // Each item becomes a one-unit trigger, named and tagged Boots, Torch or Key,
                    // which FindGameObjectsWithTag can find. In level 1 these letters are skipped
                    // and their cells stay empty corridor.
                    string item = c == 'B' ? "Boots" : c == 'T' ? "Torch" : "Key";
                    Add<Collider2D>(item, item, x, y).isTrigger = true;
                }
            }
        }

        scoreText = Add<TextMeshProUGUI>("score");
        scoreText.text = "000000";
        livesText = Add<TextMeshProUGUI>("lives");
        livesText.text = "Lives:3";
        incscoreText = Add<TextMeshProUGUI>("points");
        itemImage = Add<Image>("item");
        light = Add<Light2D>("light");
        light.pointLightInnerRadius = 2f;
        light.pointLightOuterRadius = 4f;
        var blank = Add<SpriteRenderer>("blank");
        blank.sprite = new Sprite { name = "blank" };

        // A zero-size box makes the player a point, so the half-open overlap test lets it touch
        // only the one tile that holds its centre.
        player = Body("player", "Player", start, new Vector2(0, 0)).AddComponent<PlayerController>();
        player.Set("scoreText", scoreText).Set("anim", player.GetComponent<Animator>())
            .Set("tileMapColliderPellet", pellets).Set("tileMapColliderPowerup", powerups).Set("tileMapColliderWalls", walls)
            .Set("pellet", pellet).Set("powerup", powerup).Set("itemImage", itemImage)
            .Set("bootSprite", new Sprite { name = "boots" }).Set("swordSprite", new Sprite { name = "sword" })
            .Set("torchSprite", new Sprite { name = "torch" }).Set("level1", level1).Set("blank", blank).Set("light", light);
        // This is set after the controller was added but still in time: the controller's Awake,
        // which reads the start position, runs only after Build returns, later in the same frame.
        flow.Set("player", player.transform);

        ghosts = new EnemyController[4];
        for (int i = 0; i < 4; i++)
        {
            ghosts[i] = Body(ghostNames[i], "Enemy", pen, new Vector2(1, 1)).AddComponent<EnemyController>();
            ghosts[i].ghostName = ghostNames[i];
            // At i = 0, Blinky stores its own transform, because ghosts[0] is assigned just
            // before.
            ghosts[i].Set("player", player.gameObject).Set("blinkyTransform", ghosts[0].transform).Set("scatterTarget", scatterTargets[i])
                .Set("livesText", livesText).Set("incscoreText", incscoreText);
        }
    }

    /// <summary>A moving object: a trigger box of the given size with a body and an animator.</summary>
    static GameObject Body(string name, string tag, Vector2 at, Vector2 size)
    {
        // The Rigidbody2D makes Physics2D move the object by its velocity and test its box for
        // overlaps.
        var collider = Add<Collider2D>(name, tag, at.x, at.y);
        collider.size = size;
        collider.isTrigger = true;
        collider.gameObject.AddComponent<Rigidbody2D>();
        collider.gameObject.AddComponent<Animator>();
        return collider.gameObject;
    }
}
