using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The rules that the jobs rest on.</summary>
public class RuleTests : GameTest
{
    static (int, int) Tile(Component c) => (Mathf.FloorToInt(At(c).x), Mathf.FloorToInt(At(c).y));

    [Fact]
    public void GhostTakesTheOpenWayClosestToItsTargetAndTurnsBackOnlyAtADeadEnd()
    {
        Start(1);
        var blinky = Game.ghosts[0];
        blinky.transform.position = new Vector3(-6.5f, -3.5f, 0);
        Game.player.transform.position = new Vector3(2.5f, -3.5f, 0);
        var path = new List<(int, int)> { Tile(blinky) };
        var pinkyX = new List<float>();
        for (int i = 0; i < 240; i++)
        {
            Game.Run(KeyCode.None, 1);
            if (Game.livesText.text != "Lives:3") break;
            if (path.Last() != Tile(blinky)) path.Add(Tile(blinky));
            pinkyX.Add(At(Game.ghosts[1]).x);
        }
        // Chasing the player at (2, -4): up and down tie at the start, and up comes first; then
        // right at (-7, -2) and down at (2, -2) are the ways closest to the target.
        var expected = new List<(int, int)> { (-7, -4), (-7, -3), (-7, -2), (-6, -2), (-5, -2), (-4, -2), (-3, -2), (-2, -2), (-1, -2), (0, -2), (1, -2), (2, -2), (2, -3) };
        Assert.Equal(expected, path);
        // Pinky, still penned, turns back at both dead ends of the pen row.
        Assert.InRange(pinkyX.Min(), -3.56f, -3.44f);
        Assert.InRange(pinkyX.Max(), -0.56f, -0.44f);

        Start(1);
        blinky = Game.ghosts[0];
        blinky.transform.position = new Vector3(-6.5f, -3.5f, 0);
        Game.Run(KeyCode.None, 20);
        // With the target now behind it, Blinky still goes on up, then away to the right.
        Game.player.transform.position = new Vector3(-6.5f, -5.5f, 0);
        Game.Run(KeyCode.None, 80);
        Assert.Equal((-3, -2), Tile(blinky));
    }

    [Fact]
    public void InkyAimsAtTwicePlayerAndHeadingLessBlinky()
    {
        Start(1);
        var inky = Game.ghosts[2];
        inky.transform.position = new Vector3(-3.5f, -0.5f, 0);
        Game.player.transform.position = new Vector3(0.5f, 0.5f, 0);
        Game.player.GetComponent<Rigidbody2D>().velocity = new Vector2(-3, 0);
        for (int i = 0; i < 25; i++)
        {
            Game.ghosts[0].transform.position = new Vector3(-2.5f, -5.5f, 0);
            Game.Run(KeyCode.None, 1);
        }
        // Reaching (-4, 0) with the player near (-0.5, 0.5) heading left, the target
        // 2 x (player + heading) - Blinky lies at x -4.5: left, not right.
        Assert.True(At(inky).x < -3.6f);
    }

    [Fact]
    public void GhostPointsDoubleWithinOneFrightenedRunThenStartAgain()
    {
        Start(1);
        Game.Run(KeyCode.D, 17);
        for (int i = 0; i < 4; i++) Game.ghosts[i].transform.position = new Vector3(-6.5f + i, -5.5f, 0);
        Game.Run(KeyCode.S, 10);
        Game.Run(KeyCode.None, 51);
        foreach (var (ghost, score) in Game.ghosts.Zip(new[] { "000260", "000660", "001460", "003060" }))
        {
            Assert.True(Anim(ghost).GetBool("InFrightened"));
            ghost.transform.position = At(Game.player);
            Game.Run(KeyCode.None, 1);
            Assert.Equal(score, Game.scoreText.text);
        }
        Game.Run(KeyCode.None, 630);
        Assert.Equal(200, EnemyController.ghostPoints);
    }

    [Fact]
    public void ScoreIsShownWholePastSixDigits()
    {
        Start(1);
        Game.player.incrScore(999990);
        Assert.Equal("999990", Game.scoreText.text);
        Game.Run(KeyCode.D, 17);
        Assert.Equal("1000000", Game.scoreText.text);
    }
}
