using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

/// <summary>
/// The one sound and game-flow controller of each scene: plays the sounds, holds the shared
/// movement flag and runs the player's death and respawn.
/// </summary>
public class SingletonController : MonoBehaviour
{
    public static SingletonController Instance;
    public static bool isMove;

    [SerializeField] AudioSource fanFare;
    [SerializeField] AudioSource menuMusic;
    [SerializeField] AudioSource footstep;
    [SerializeField] AudioSource wakaNoise;
    [SerializeField] AudioSource winNoise;
    [SerializeField] AudioSource swipe;
    [SerializeField] AudioSource playerDeath;
    [SerializeField] AudioSource playerLoss;
    [SerializeField] AudioSource sirens;
    [SerializeField] AudioSource whoosh;

    // Null in the menu, which has no player.
    [SerializeField] Transform player;
    Vector3 playerStart;

    void Awake()
    {
        // Set in Awake so that other scripts can use it from their Start.
        Instance = this;
        isMove = true;
        if (player != null)
        {
            playerStart = player.position;
        }
    }

    public void startFanFare() { fanFare.Play(); }
    public void startMenuMusic() { menuMusic.Play(); }
    public void startFootstep() { footstep.Play(); }
    public void startWakaNoise() { wakaNoise.Play(); }
    public void startWinNoise() { winNoise.Play(); }
    public void startSwipe() { swipe.Play(); }
    public void startPlayerDeath() { playerDeath.Play(); }
    public void startPlayerLoss() { playerLoss.Play(); }
    public void startSirens() { sirens.Play(); }
    public void stopSirens() { sirens.Stop(); }
    public void startWhoosh() { whoosh.Play(); }
    public void stopWhoosh() { whoosh.Stop(); }

    public IEnumerator makePlayerDie()
    {
        // Everything stays frozen while the death sound plays.
        isMove = false;
        yield return new WaitForSeconds(2f);
        player.position = playerStart;

        // Held long enough for every ghost's FixedUpdate to see it and go back to the pen.
        EnemyController.goToSpawn = true;
        yield return new WaitForSeconds(0.1f);
        EnemyController.goToSpawn = false;

        isMove = true;
        startWhoosh();
    }

    public IEnumerator showScoreGained(TextMeshProUGUI text, int points)
    {
        text.text = points.ToString();
        yield return new WaitForSeconds(1f);
        text.text = "";
    }
}
