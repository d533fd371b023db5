/*
 * xUnit tests launch a scene through Game, hold keys for frames with Game.Run, and check
 * positions, texts, animator flags and the sounds printed to standard output. GameTest sends
 * Console output to its own writer, so Played counts the "sound: name" lines written during one
 * test. Engine timing, Random and the ghost points are static and outlive a test, so the
 * constructor resets them, and the assembly attribute stops tests from running in parallel. At
 * 0.02 s a frame, 50 frames make one second, which is how the frame counts below map onto the
 * game's timings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Plays the example's scenes as a fresh launch of the game would.</summary>
public abstract class GameTest
{
    readonly StringWriter speaker = new StringWriter();

    protected GameTest()
    {
        Console.SetOut(speaker);
        UnityEngine.Random.InitState(39);
        EnemyController.ghostPoints = 200;
        Engine.frameTime = Engine.fixedDeltaTime;
    }

    internal int Played(string sound) => speaker.ToString().Split('\n').Count(line => line == "sound: " + sound);
    internal static Animator Anim(Component c) => c.GetComponent<Animator>();
    internal static Vector3 At(Component c) => c.transform.position;

    /// <summary>
    /// Checks the condition before each frame and stops early once it holds. If it still fails
    /// after the given number of frames, the assert fails.
    /// </summary>
    internal static void RunUntil(Func<bool> done, int frames)
    {
        for (int i = 0; i < frames && !done(); i++) Game.Run(KeyCode.None, 1);
        Assert.True(done());
    }

    internal static void Start(int scene)
    {
        Game.Load(scene);
        // This one frame builds the pending scene and runs Awake and Start of its scripts, so the
        // scene is ready on return.
        Game.Run(KeyCode.None, 1);
    }
}

/// <summary>One test a job of shared/JOBS.md.</summary>
public class JobTests : GameTest
{
    [Fact]
    public void MenuPlaysTheFanfareThenTheMusicAndReturnStartsLevel1()
    {
        Start(0);
        Assert.Equal(1, Played("fanFare"));
        // Start's frame plus 399 makes 400 frames, or 8 s, and the music starts on the frame
        // after.
        Game.Run(KeyCode.None, 399);
        Assert.Equal(0, Played("menuMusic"));
        Game.Run(KeyCode.None, 1);
        Assert.Equal(1, Played("menuMusic"));
        // Two frames are needed, because a load asked for in one frame is only built at the start
        // of the next.
        Game.Run(KeyCode.Return, 2);
        Assert.Equal(1, Game.scene);
    }

    [Fact]
    public void PlayerMovesThreeUnitsASecondTurnsAtACentreAndStopsBeforeAWall()
    {
        Start(1);
        // 50 frames at 3 units a second take the player from x -1.5 to x 1.5.
        Game.Run(KeyCode.D, 50);
        Assert.Equal(1.5f, At(Game.player).x, 3);
        Assert.InRange(Played("footstep"), 5, 6);
        // Up is walled at x 1.5, so the turn waits for the next centre.
        Game.Run(KeyCode.W, 30);
        Assert.Equal(2.5f, At(Game.player).x, 3);
        Assert.InRange(At(Game.player).y, 1f, 1.5f);
        // Column x 2.5 is open up to row y 8.5, with the outer wall at y 9 above it.
        Game.Run(KeyCode.UpArrow, 150);
        Assert.Equal((2.5f, 8.5f), ((float)Math.Round(At(Game.player).x, 3), At(Game.player).y));
    }

    [Fact]
    public void PelletsAreEatenForTenPointsEach()
    {
        Start(1);
        // 17 frames move the player 1.02 units, past x -1 into cell (-1, 0) with the first pellet,
        // but short of the next pellet at x 0.
        Game.Run(KeyCode.D, 17);
        Assert.Null(Game.pellets.GetTile(new Vector3Int(-1, 0, 0)));
        Assert.Equal("000010", Game.scoreText.text);
        Assert.Equal(1, Played("wakaNoise"));
        // 34 more frames reach about x 1.56, taking the pellets at x 0 and x 1.
        Game.Run(KeyCode.D, 34);
        Assert.Equal("000030", Game.scoreText.text);
    }

    [Fact]
    public void ClearingLevel1WinsAndLoadsLevel2()
    {
        Start(1);
        // As if all but the pellet beside the start had been eaten.
        for (int x = -8; x < 4; x++)
        {
            for (int y = -7; y < 10; y++)
            {
                Game.powerups.SetTile(new Vector3Int(x, y, 0), null);
                if (x != -1 || y != 0) Game.pellets.SetTile(new Vector3Int(x, y, 0), null);
            }
        }
        Game.Run(KeyCode.D, 17);
        Assert.Equal(1, Played("winNoise"));
        Assert.True(Anim(Game.player).GetBool("IsWin"));
        var stopped = At(Game.player);
        Game.Run(KeyCode.D, 100);
        Assert.Equal(stopped, At(Game.player));
        Assert.Equal(1, Game.scene);
        Game.Run(KeyCode.None, 20);
        Assert.Equal(2, Game.scene);
    }

    [Fact]
    public void GhostsLeaveThePenInTurnAndReverseAtEachChangeOfMode()
    {
        Start(1);
        var left = new float[4];
        var pinky = Game.ghosts[1].GetComponent<Rigidbody2D>();
        var reversals = new List<int>();
        var heading = pinky.velocity;
        // The sword taken at once keeps the player alive until Clyde is out.
        for (int frame = 2; frame < 1650; frame++)
        {
            // Frame numbers count from the load, since Start used frame 1, so frame × 0.02 is the
            // time in seconds. Holding A and then S steers the player onto a powerup.
            Game.Run(frame <= 17 ? KeyCode.A : frame <= 51 ? KeyCode.S : KeyCode.None, 1);
            for (int i = 0; i < 4; i++)
            {
                // Below y -4, a ghost has gone down out of the pen row toward the door; the time
                // of its first such frame is kept.
                if (left[i] == 0 && At(Game.ghosts[i]).y < -4) left[i] = frame * Engine.frameTime;
            }
            // A velocity opposite to the last frame's counts as turning back. The first 400
            // frames, or 8 s, are skipped.
            if (frame > 400 && pinky.velocity == -heading) reversals.Add(frame);
            heading = pinky.velocity;
            if (frame == 1200) Assert.True(At(pinky).y > 4, "Pinky scatters to its top-left corner");
        }
        Assert.Equal("Lives:3", Game.livesText.text);
        // Release times are about 0, 5, 15 and 30 s, and each window allows 2.2 s.
        Assert.InRange(left[0], 0.1f, 2.3f);
        Assert.InRange(left[1], 5f, 7.2f);
        Assert.InRange(left[2], 15f, 17.2f);
        Assert.InRange(left[3], 30f, 32.2f);
        // Out of the pen, Pinky turns back only when scatter gives way to chase at 25 s.
        Assert.Equal(new List<int> { 1252 }, reversals);
    }

    [Fact]
    public void SwordFreezesThenFrightensTheGhostsOutsideThePen()
    {
        Start(1);
        // First come 60 idle frames, or 1.2 s. Then one pellet and the powerup below it bring the
        // score to 60.
        Game.Run(KeyCode.None, 60);
        Game.Run(KeyCode.D, 17);
        Game.Run(KeyCode.S, 10);
        Assert.Equal("000060", Game.scoreText.text);
        Assert.Equal(1, Played("swipe"));
        var frozen = Game.ghosts.Select(At).ToList();
        // The ghosts stay put for 48 frames, and the sirens and the frightened look begin by the
        // 50th frame, or 1 s.
        Game.Run(KeyCode.None, 48);
        Assert.Equal(frozen, Game.ghosts.Select(At));
        Assert.Equal(0, Played("sirens"));
        Game.Run(KeyCode.None, 2);
        Assert.Equal(1, Played("sirens"));
        var blinky = Game.ghosts[0];
        Assert.True(Anim(blinky).GetBool("InFrightened"));
        // Pinky is still in the pen row, which the sword leaves alone.
        Assert.False(Anim(Game.ghosts[1]).GetBool("InFrightened"));
        var from = At(blinky);
        Game.Run(KeyCode.None, 25);
        // 25 frames, or 0.5 s, cover one unit of path, which is 2 units a second while frightened.
        Assert.Equal(1f, Math.Abs(from.x - At(blinky).x) + Math.Abs(from.y - At(blinky).y), 2);
        // A second sword, taken before the 12.5 s are up, starts them again.
        Game.Run(KeyCode.W, 17);
        Game.Run(KeyCode.A, 51);
        Game.Run(KeyCode.S, 10);
        Assert.Equal(2, Played("swipe"));
        // Counted from the end of the second set of S frames, 529 frames is 10.58 s and 554 frames
        // is 11.08 s. The late flag comes between them, and frightened mode ends within the next
        // 2.5 s.
        Game.Run(KeyCode.None, 529);
        Assert.True(Anim(blinky).GetBool("InFrightened"));
        Assert.False(Anim(blinky).GetBool("InFrightenedLate"));
        Game.Run(KeyCode.None, 25);
        Assert.True(Anim(blinky).GetBool("InFrightenedLate"));
        Assert.Equal(0, Played("whoosh"));
        Game.Run(KeyCode.None, 125);
        Assert.False(Anim(blinky).GetBool("InFrightened"));
        Assert.Equal(1, Played("whoosh"));
    }

    [Fact]
    public void EatenGhostScoresAndGoesBackToThePen()
    {
        Start(1);
        Game.Run(KeyCode.None, 60);
        Game.Run(KeyCode.D, 17);
        Game.Run(KeyCode.S, 10);
        Game.Run(KeyCode.None, 50);
        Game.Run(KeyCode.S, 17);
        Game.Run(KeyCode.A, 100);
        var blinky = Game.ghosts[0];
        RunUntil(() => Game.scoreText.text == "000330", 200);
        Assert.Equal("200", Game.incscoreText.text);
        Assert.True(Anim(blinky).GetBool("IsEaten"));
        // It keeps its frightened speed until the next tile centre.
        Game.Run(KeyCode.None, 15);
        var from = At(blinky);
        // Then 5 frames, or 0.1 s, cover one unit, which is 10 units a second.
        Game.Run(KeyCode.None, 5);
        Assert.Equal(1f, Math.Abs(from.x - At(blinky).x) + Math.Abs(from.y - At(blinky).y), 2);
        RunUntil(() => !Anim(blinky).GetBool("IsEaten"), 200);
        Assert.Equal((-2, -4), (Mathf.FloorToInt(At(blinky).x), Mathf.FloorToInt(At(blinky).y)));
        Assert.Equal("", Game.incscoreText.text);
        Game.Run(KeyCode.None, 10);
        Assert.True(At(blinky).y < -4);
    }

    [Fact]
    public void CaughtPlayerLosesALifeAndRespawnsUntilNoneAreLeft()
    {
        Start(2);
        // 84 frames at 3 units a second cover 5.04 units, enough to reach the boots at x -6.5, and
        // E then uses the boots.
        Game.Run(KeyCode.A, 84);
        Game.Run(KeyCode.E, 1);
        Game.Run(KeyCode.D, 30);
        Game.Run(KeyCode.S, 10);
        Assert.Equal(PlayerController.Item.Sword, Game.player.currItem);
        Assert.Equal(5f, Game.player.movespeed);
        RunUntil(() => Game.livesText.text == "Lives:2", 1000);
        Assert.Equal(1, Played("playerDeath"));
        Assert.Equal(PlayerController.Item.None, Game.player.currItem);
        Assert.Equal("blank", Game.itemImage.sprite.name);
        var caught = At(Game.player);
        // The death coroutine waits 2 s, or 100 frames, before moving the player back, so after 99
        // frames the player is still where it was caught.
        Game.Run(KeyCode.None, 99);
        Assert.Equal(caught, At(Game.player));
        Assert.Equal(0, Played("whoosh"));
        Game.Run(KeyCode.None, 2);
        Assert.Equal(new Vector3(-1.5f, 0.5f, 0), At(Game.player));
        // By the respawn every ghost is back on the pen centre. The whoosh comes 0.1 s later, as
        // the death coroutine ends.
        Assert.All(Game.ghosts, g => Assert.Equal(new Vector3(-1.5f, -3.5f, 0), At(g)));
        Assert.Equal(3f, Game.player.movespeed);
        Assert.Equal(4f, Game.light.pointLightOuterRadius);
        Game.Run(KeyCode.D, 5);
        Assert.Equal(1, Played("whoosh"));
        Assert.True(At(Game.player).x > -1.5f);
        RunUntil(() => Game.livesText.text == "Lives:0", 5000);
        Assert.Equal(1, Played("playerLoss"));
        // After 150 frames, or 3 s, the game is still in level 2, and the menu is built within 2
        // more frames.
        Game.Run(KeyCode.None, 150);
        Assert.Equal(2, Game.scene);
        Game.Run(KeyCode.None, 2);
        Assert.Equal(0, Game.scene);
    }

    [Fact]
    public void ItemsArePickedUpThenUsedWithE()
    {
        Start(2);
        Game.Run(KeyCode.A, 84);
        Assert.Equal("000090", Game.scoreText.text);
        Assert.Equal("boots", Game.itemImage.sprite.name);
        Assert.Empty(GameObject.FindGameObjectsWithTag("Boots"));
        // The boots still held are used up when the torch is picked up.
        Game.Run(KeyCode.D, 150);
        // By now the player has run back right along y 0.5, past the start, to the torch at x 2.5.
        Assert.Equal("000170", Game.scoreText.text);
        Assert.Equal(PlayerController.Item.Torch, Game.player.currItem);
        Assert.Equal("torch", Game.itemImage.sprite.name);
        Assert.Equal((5f, 0.1f, 3f, 5f), (Game.player.movespeed, Game.player.turnThreshold, Game.light.pointLightInnerRadius, Game.light.pointLightOuterRadius));
        Assert.Equal(1f, Anim(Game.player).GetLayerWeight(2));
        // At 100 frames a second, E falls on a frame with no fixed step; the next step uses it.
        Engine.frameTime = 0.01f;
        Game.Run(KeyCode.E, 1);
        Game.Run(KeyCode.None, 1);
        Engine.frameTime = Engine.fixedDeltaTime;
        Assert.Equal((3f, 5f, 7f), (Game.player.movespeed, Game.light.pointLightInnerRadius, Game.light.pointLightOuterRadius));
        Assert.Equal((0f, 1f), (Anim(Game.player).GetLayerWeight(2), Anim(Game.player).GetLayerWeight(3)));
        Assert.Equal(PlayerController.Item.None, Game.player.currItem);
        Assert.Equal("blank", Game.itemImage.sprite.name);
        Game.Run(KeyCode.A, 50);
        Game.Run(KeyCode.S, 10);
        Assert.Equal("sword", Game.itemImage.sprite.name);
        Assert.Equal(0, Played("swipe"));
        // Using the sword plays the swipe and puts the light back to the radii the scene starts
        // with.
        Game.Run(KeyCode.E, 1);
        Assert.Equal(1, Played("swipe"));
        Assert.Equal((2f, 4f), (Game.light.pointLightInnerRadius, Game.light.pointLightOuterRadius));
    }

    [Fact]
    public void KeyOpensTheLevel2Exit()
    {
        Start(2);
        Game.Run(KeyCode.A, 84);
        Game.Run(KeyCode.E, 1);
        // With the boots used, 80 frames at 5 units a second climb 8 units to y 8.5. Then 30
        // frames reach the exit at x -3.5.
        Game.Run(KeyCode.W, 80);
        Game.Run(KeyCode.D, 30);
        // Standing on the exit without the key does nothing.
        Assert.Equal((-3.5f, 8.5f), ((float)Math.Round(At(Game.player).x, 3), At(Game.player).y));
        Game.Run(KeyCode.None, 1);
        Assert.Equal(0, Played("winNoise"));
        // 40 frames, or 4 units at 5 a second, reach the key at x 0.5, and 40 frames back return
        // the player to the exit.
        Game.Run(KeyCode.D, 40);
        Assert.Empty(GameObject.FindGameObjectsWithTag("Key"));
        Game.Run(KeyCode.A, 40);
        Assert.Equal(1, Played("winNoise"));
        Assert.True(Anim(Game.player).GetBool("IsWin"));
        Assert.Null(Game.walls.GetTile(new Vector3Int(-4, 9, 0)));
        Game.Run(KeyCode.None, 130);
        Assert.Equal(0, Game.scene);
        // The won level's frozen time does not hold up the menu music.
        Game.Run(KeyCode.None, 400);
        Assert.Equal(1, Played("menuMusic"));
    }
}
