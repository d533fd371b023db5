using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>One test a job of shared/JOBS.md, played on the example's scenes.</summary>
public class JobTests
{
    readonly StringWriter speaker = new StringWriter();

    public JobTests()
    {
        // Each test starts as a fresh launch of the game would.
        Console.SetOut(speaker);
        UnityEngine.Random.InitState(39);
        EnemyController.ghostPoints = 200;
    }

    internal int Played(string sound) => speaker.ToString().Split('\n').Count(line => line == "sound: " + sound);
        internal static Animator Anim(Component c) => c.GetComponent<Animator>();
    internal static Vector3 At(Component c) => c.transform.position;

    internal static void Start(int scene)
    {
        Game.Load(scene);
        Game.Run(KeyCode.None, 1);
    }

    [Fact]
    public void MenuPlaysTheFanfareThenTheMusicAndReturnStartsLevel1()
    {
        Start(0);
        Assert.Equal(1, Played("fanFare"));
        Game.Run(KeyCode.None, 399);
        Assert.Equal(0, Played("menuMusic"));
        Game.Run(KeyCode.None, 1);
        Assert.Equal(1, Played("menuMusic"));
        Game.Run(KeyCode.Return, 2);
        Assert.Equal(1, Game.scene);
    }

    [Fact]
    public void PlayerMovesThreeUnitsASecondAndStopsBeforeAWall()
    {
        Start(1);
        Game.Run(KeyCode.D, 50);
        Assert.Equal(1.5f, At(Game.player).x, 3);
        Assert.InRange(Played("footstep"), 5, 6);
        Game.Run(KeyCode.RightArrow, 50);
        Assert.Equal(new Vector3(2.5f, 0.5f, 0), At(Game.player));
        Game.Run(KeyCode.W, 25);
        Assert.Equal(2f, At(Game.player).y, 3);
    }

    [Fact]
    public void PelletsAreEatenForTenPointsEach()
    {
        Start(1);
        Game.Run(KeyCode.D, 17);
        Assert.Null(Game.pellets.GetTile(new Vector3Int(-1, 0, 0)));
        Assert.Equal("000010", Game.scoreText.text);
        Assert.Equal(1, Played("wakaNoise"));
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
    public void GhostsLeaveThePenInTurn()
    {
        Start(1);
        var left = new float[4];
        // The sword taken at once keeps the player alive until Clyde is out.
        for (int frame = 1; frame < 1650; frame++)
        {
            Game.Run(frame <= 17 ? KeyCode.A : frame <= 51 ? KeyCode.S : KeyCode.None, 1);
            for (int i = 0; i < 4; i++)
            {
                if (left[i] == 0 && At(Game.ghosts[i]).y < -4) left[i] = frame * Engine.frameTime;
            }
        }
        Assert.Equal("Lives:3", Game.livesText.text);
        Assert.InRange(left[0], 0.1f, 2.3f);
        Assert.InRange(left[1], 5f, 7.2f);
        Assert.InRange(left[2], 15f, 17.2f);
        Assert.InRange(left[3], 30f, 32.2f);
    }

    [Fact]
    public void SwordFreezesThenFrightensTheGhostsOutsideThePen()
    {
        Start(1);
        Game.Run(KeyCode.None, 60);
        Game.Run(KeyCode.D, 17);
        Game.Run(KeyCode.S, 10);
        Assert.Equal("000060", Game.scoreText.text);
        Assert.Equal(1, Played("swipe"));
        var frozen = Game.ghosts.Select(At).ToList();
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
        Assert.Equal(1f, Math.Abs(from.x - At(blinky).x) + Math.Abs(from.y - At(blinky).y), 2);
        Game.Run(KeyCode.None, 450);
        Assert.False(Anim(blinky).GetBool("InFrightenedLate"));
        Game.Run(KeyCode.None, 50);
        Assert.True(Anim(blinky).GetBool("InFrightenedLate"));
        Assert.Equal(0, Played("whoosh"));
        Game.Run(KeyCode.None, 125);
        Assert.False(Anim(blinky).GetBool("InFrightened"));
        Assert.Equal(1, Played("whoosh"));
    }
}
