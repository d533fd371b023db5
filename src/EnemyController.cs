/*
 * Drives one ghost on a grid whose tile centres sit at half-unit coordinates. Each physics step it
 * snaps the ghost onto its lane. When the ghost is within turnThreshold of a tile centre, it
 * raycasts the three non-reverse directions and picks the next one: the only opening in a
 * corridor, a reversal at a dead end, a random opening while frightened, or else the opening
 * nearest the target tile. Two coroutines run alongside, one timing the Chase/Scatter cycle and
 * raising pleaseFlip, the other holding canLeave false until this ghost may leave the pen. The
 * static qFrightened, goToSpawn and ghostPoints are shared by all ghosts, while qThisFrightened
 * and the frightened coroutine are kept per ghost so each reacts once per request.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using TMPro;

public class EnemyController : MonoBehaviour
{
    [SerializeField] GameObject player;
    Rigidbody2D playerRB;
    PlayerController playercont;
    [SerializeField] Transform blinkyTransform;
    /// <summary>
    /// Corner tile used as the target in Scatter, and as Clyde's target whenever Clyde is within 5
    /// units of the player.
    /// </summary>
    [SerializeField] Vector2 scatterTarget;

    [SerializeField] TextMeshProUGUI livesText;
    [SerializeField] TextMeshProUGUI incscoreText;

    /// <summary>
    /// Set per state: 3 normally, 2 while frightened and 10 while eaten. Every velocity below is a
    /// unit direction times this value.
    /// </summary>
    float movespeed = 3f;
    /// <summary>
    /// Distance from a tile centre at which a new direction may be chosen. It narrows to 0.03 while
    /// frightened and is restored to 0.05 afterwards.
    /// </summary>
    float turnThreshold = 0.05f;
    Vector2 target;

    Animator enemyAnimator;
    Rigidbody2D rb;
    public string ghostName;
    public enum EnemyState
    {
        Chase,
        Scatter,
        Frightened,
        Eaten
    };
    EnemyState state;
    /// <summary>
    /// Shared by every ghost. It doubles on each ghost eaten, giving 200, 400, 800, 1600, and
    /// returns to 200 when a frightened period ends.
    /// </summary>
    static public int ghostPoints = 200;
    /// <summary>
    /// Shared reset request read by every ghost. The startedyet latch makes each ghost act on it
    /// once until it is cleared again.
    /// </summary>
    static public bool goToSpawn = false;

    //USED FOR SCATTER
    Vector2 lastVel;
    /// <summary>
    /// Ghost velocity from the previous physics step. It is read at the lower pen tile to tell a
    /// ghost arriving from above.
    /// </summary>
    [SerializeField] Vector2 lastVelEnemy;
    /// <summary>
    /// Pending reversal request. It is cleared only when applied, so a request blocked by
    /// dontTurnBack takes effect once the block ends.
    /// </summary>
    [SerializeField] bool pleaseFlip;

    /// <summary>
    /// Index into dirs of the current heading. (prevAnsDir + 2) % 4 is always the opposite heading,
    /// e.g. 1 (left) gives 3 (right).
    /// </summary>
    int prevAnsDir;
    /// <summary>
    /// Order up, left, down, right, matching the 0 to 3 values written to the animator's Dir
    /// integer.
    /// </summary>
    Vector2[] dirs = { Vector2.up, Vector2.left, Vector2.down, Vector2.right };

    //USED FOR FRIGHTENED
    [SerializeField] bool dontTurnBack;
    /// <summary>
    /// Shared request to frighten every ghost. It is cleared by the first ghost whose frightened
    /// period finishes.
    /// </summary>
    static public bool qFrightened;
    /// <summary>
    /// Marks that this ghost has already answered the current qFrightened request, so the request
    /// is not taken up again each step.
    /// </summary>
    public bool qThisFrightened;
    bool pauseScatterChase;
    /// <summary>
    /// Kept as a field so PlayerController can stop this ghost's running frightened period before
    /// starting a new one.
    /// </summary>
    public IEnumerator frightenedCoroutineStorer;

    bool canLeave;
    IEnumerator scatterChaseHolder;
    IEnumerator queueLeaveHolder;
    
    bool startedyet;
    void Start()
    {
        playerRB = player.GetComponent<Rigidbody2D>();
        playercont = player.GetComponent<PlayerController>();
        rb = GetComponent<Rigidbody2D>();
        lastVel = Vector2.left;

        canLeave = false;
        // Handles are stored so the same coroutines can be stopped during a goToSpawn reset.
        scatterChaseHolder = ScatterChaseStates();
        queueLeaveHolder = QueueLeave();
        StartCoroutine(scatterChaseHolder);
        StartCoroutine(queueLeaveHolder);

        prevAnsDir = 1;

        enemyAnimator = GetComponent<Animator>();

        dontTurnBack = false;
        qFrightened = false;
        qThisFrightened = false;
        pauseScatterChase = false;
        goToSpawn = false;
    }
    void FixedUpdate()
    {
        
        // Runs once per goToSpawn request. It stops the two coroutines and starts fresh
        // enumerators, so the pen delay and Chase/Scatter schedule start over instead of resuming.
        if(goToSpawn && !startedyet){
            startedyet = true;
            SingletonController.Instance.stopSirens();
            enemyAnimator.SetBool("InFrightened", false);
            enemyAnimator.SetBool("InFrightenedLate", false);
            StopCoroutine(scatterChaseHolder);
            StopCoroutine(queueLeaveHolder);
            scatterChaseHolder = ScatterChaseStates();
            queueLeaveHolder = QueueLeave();
            StartCoroutine(scatterChaseHolder);
            StartCoroutine(queueLeaveHolder);
            player.GetComponent<Animator>().SetLayerWeight(1,0f);
            player.GetComponent<Animator>().SetLayerWeight(2,0f);
            player.GetComponent<Animator>().SetLayerWeight(3,0f);
            playercont.resetStats();
            transform.position = new Vector3(-1.5f, -3.5f, 0);
        }
        else if(!goToSpawn){
            startedyet = false;
        }

        if (SingletonController.isMove)
        {

            // Reversals are held while dontTurnBack is set, and an Eaten ghost never reverses. The
            // request stays pending until it can be applied.
            if (pleaseFlip && !dontTurnBack && state != EnemyState.Eaten)
            {
                pleaseFlip = false;
                rb.velocity = -rb.velocity;
                prevAnsDir = (prevAnsDir + 2) % 4;
                enemyAnimator.SetInteger("Dir", prevAnsDir);
            }

            // An Eaten ghost only marks the request as seen. A ghost on the tile row at y=-3.5
            // between x=-3.5 and x=-0.5 also skips the coroutine, yet it is still marked.
            if (qFrightened && !qThisFrightened){ 
                frightenedCoroutineStorer = EnterFrightened();
                qThisFrightened = true;
                
                if (state != EnemyState.Eaten){
                    if (Mathf.Round(transform.position.x - 0.5f) > -5 && Mathf.Round(transform.position.x - 0.5f) < 0 && Mathf.Round(transform.position.y - 0.5f) == -4){

                    }
                    else {
                        StartCoroutine(frightenedCoroutineStorer);
                    }
                }
            }


            //FIXES THE HIT HARD THING

            if (rb.velocity.x == 0)
            {
                // A ghost moving vertically is pulled to the nearest column centre, e.g. x=2.47
                // gives Round(2.97) - 0.5 = 2.5. The next line does the same for rows.
                transform.position = new Vector2(Mathf.Round(transform.position.x + 0.5f) - 0.5f, transform.position.y);
            }
            if (rb.velocity.y == 0)
            {
                transform.position = new Vector2(transform.position.x, Mathf.Round(transform.position.y + 0.5f) - 0.5f);
            }
            

            // Both coordinates must be near a tile centre, so decisions happen only at tile
            // centres.
            if (XCloseToInt() && YCloseToInt())
            {
                SetTarget();
                int numWalls = 0;
                bool[] isClear = new bool[4];

                int ansDir;
                for (int i = 0; i < 4; i++)
                {
                    // The reverse direction is never probed. Its isClear stays false and it does
                    // not count toward numWalls, so numWalls runs from 0 to 3.
                    if (i != (prevAnsDir + 2) % 4)
                    {
                        LayerMask mask = LayerMask.GetMask("Wall");
                        // A 1-unit ray reaches the neighbouring tile centre. Only objects on the
                        // Wall layer whose tag contains Wall block a direction.
                        RaycastHit2D hit = Physics2D.Raycast(transform.position, dirs[i], 1f, mask);
                        isClear[i] = true;
                        if (hit.collider != null && hit.collider.tag.Contains("Wall"))
                        {
                            isClear[i] = false;
                            numWalls++;
                        }
                    }
                }


                //IF IS CLEAR, DETERMINE NEXT DIRECTION

                //INSIDE A HALLWAY / TRAP "TUNNEL"
                if (numWalls == 2)
                {
                    // With two of the three forward directions walled, exactly one isClear entry
                    // is true, so this loop stops on it.
                    int index = 0;
                    while (!isClear[index])
                    {
                        index++;
                    }
                    ansDir = index;
                }
                //DEAD END CASE
                else if (numWalls == 3)
                {
                    // All three forward directions are walled, so the ghost reverses. The 1-second
                    // dontTurnBack keeps a pending flip from turning it straight back.
                    ansDir = (prevAnsDir + 2) % 4;
                    StartCoroutine(DontTurnBack());
                }
                //DETERMINE POSSIBLE MOVE WITH TARGET TILE
                else if (state != EnemyState.Frightened)
                {
                    Vector2 curr = transform.position;
                    Vector2 direction = target - curr;
                    float mDist = float.MaxValue;
                    int bDir = -1;
                    for (int i = 0; i < 4; i++)
                    {
                        if (isClear[i])
                        {
                            // direction - dirs[i] is the offset from the neighbouring tile to the
                            // target. With the target 3 right and 0.5 up, right scores 4.25 and up
                            // scores 9.25, so right wins.
                            Vector2 n = direction - dirs[i];
                            float dist = n.x * n.x + n.y * n.y;
                            if (mDist > dist)
                            {
                                mDist = dist;
                                bDir = i;
                            }
                        }
                    }
                    ansDir = bDir;
                }
                //FRIGHTENED
                else
                {
                    // numWalls is 0 or 1 here, so 3 - numWalls is the count of clear directions. r
                    // picks one of them, and the loop walks to the r-th clear index, e.g. isClear
                    // {F,T,F,T} with r=1 gives index 3.
                    int r = Random.Range(0, 3 - numWalls);
                    int i = 0;
                    while (r != 0 || !isClear[i])
                    {
                        if (isClear[i])
                        {
                            r--;
                        }
                        i++;
                    }
                    ansDir = i;
                }

                //CONDITION FOR ENTERING SPAWN POINT
                if (Mathf.Round(transform.position.x - 0.5f) == -2 && Mathf.Round(transform.position.y - 0.5f) == -4 && state != EnemyState.Frightened)
                {
                    // This is the tile at (-1.5, -3.5). A ghost allowed to leave heads down at
                    // normal speed, and an Eaten ghost becomes Chase again. Otherwise it paces
                    // left or right.
                    if (canLeave){
                        if (state == EnemyState.Eaten) {
                            enemyAnimator.SetBool("IsEaten", false);
                            state = EnemyState.Chase;
                        }
                        movespeed = 3;
                        rb.velocity = Vector2.down * movespeed;
                        prevAnsDir = 2;
                        enemyAnimator.SetInteger("Dir", 2);
                        StartCoroutine(DontTurnBack());
                    }
                    else {

                        // horRand 0 gives direction 3 with velocity left * -1, which is right.
                        // horRand 1 gives direction 1 with velocity left.
                        int horRand = Random.Range(0,2);
                        prevAnsDir = 3 - 2*horRand;
                        enemyAnimator.SetInteger("Dir", 3 - 2*horRand);
                        rb.velocity = Vector2.left * movespeed * (2*horRand - 1);
                    }
                }
                //ADJUST COLISSION ON SPAWN POINT
                else if (Mathf.Round(transform.position.x - 0.5f) == -2 && Mathf.Round(transform.position.y - 0.5f) == -6)
                {
                    // This is the tile at (-1.5, -5.5). An Eaten ghost turns up. Another ghost
                    // arriving downward or standing still picks left or right at random.
                    if(state == EnemyState.Eaten) {
                        rb.velocity = Vector2.up * movespeed;
                        prevAnsDir = 0;
                        enemyAnimator.SetInteger("Dir", 0);
                    }
                    else if (lastVelEnemy.y < 0 || rb.velocity == new Vector2(0, 0))
                    {
                        int horRand = Random.Range(0,2);
                        prevAnsDir = 3 - 2*horRand;
                        enemyAnimator.SetInteger("Dir", 3 - 2*horRand);
                        rb.velocity = Vector2.left * movespeed * (2*horRand - 1);
                    }
                    
                }
                //REGULAR CASE
                else
                {
                    // ansDir is always set on this path, because the cases above cover every
                    // numWalls value.
                    rb.velocity = dirs[ansDir] * movespeed;
                    prevAnsDir = ansDir;
                    enemyAnimator.SetInteger("Dir", ansDir);
                }




            }
            

            //CATCH 1 QUEUED MOVE FOR SCATTER & CHASE
            if (playerRB.velocity != new Vector2(0, 0))
            {
                // Records the player's last non-zero velocity, which Pinky and Inky add to the
                // player's position. If that velocity equals up at this ghost's speed, a left
                // component of equal size is added.
                lastVel = playerRB.velocity;
                if (lastVel == Vector2.up * movespeed) // Clyde Issue
                {
                    lastVel = lastVel + Vector2.left * movespeed; // Offset the error
                }
            }

            // Stored after the decision so the next decision sees the velocity from before it.
            lastVelEnemy = rb.velocity;

        }
        else
        {
            // While movement is paused, the ghost is held in place every step.
            rb.velocity = new Vector2(0,0);
        }
    }

    /// <summary>
    /// Frightened leaves target as it was, since the frightened branch chooses at random.
    /// </summary>
    void SetTarget()
    {
        if (state == EnemyState.Chase)
        {
            switch (ghostName)
            {
                case "Blinky":
                    target = player.transform.position;
                    break;
                case "Pinky":
                    // lastVel is a velocity, so at speed 3 this points 3 units ahead of the
                    // player.
                    target = player.transform.position;
                    target += lastVel;
                    break;
                case "Inky":
                    // Computes 2 * (player + lastVel) - Blinky. With player (0,0), lastVel (3,0)
                    // and Blinky (2,4), the target is (4,-4).
                    target = 2 * player.transform.position;
                    target += 2 * lastVel;
                    target -= (Vector2)blinkyTransform.position;
                    break;
                case "Clyde":
                    target = player.transform.position;
                    // If the squared distance is under 25 (within 5 units), Clyde targets its
                    // scatter corner. Otherwise it targets the player.
                    var fromPlayer = (Vector2)transform.position - target;
                    if (25 > fromPlayer.x * fromPlayer.x + fromPlayer.y * fromPlayer.y)
                    {
                        target = scatterTarget;
                    }
                    break;
                default:
                    Debug.Log("ya fucked up");
                    break;
            }
        }
        else if (state == EnemyState.Scatter)
        {
            target = scatterTarget;
        }
        else if (state == EnemyState.Eaten)
        {
            target = new Vector2(-1.5f, -6.5f);
        }
    }



    /// <summary>
    /// Returns true when |a - b| &lt;= thres, e.g. (2, 2.03, 0.05) gives true.
    /// </summary>
    public static bool FastApprox(float a, float b, float thres)
    {
        var dis = a < b ? b - a : a - b;
        return dis <= thres;
    }

    public bool XCloseToInt()
    {
        // Tile centres sit at n + 0.5, so x - 0.5 is compared with its rounded value. x=2.53 gives
        // |2 - 2.03| = 0.03.
        return FastApprox(Mathf.Round(transform.position.x - 0.5f), transform.position.x - 0.5f, turnThreshold);
    }
    public bool YCloseToInt()
    {
        return FastApprox(Mathf.Round(transform.position.y - 0.5f), transform.position.y - 0.5f, turnThreshold);
    }


    /// <summary>
    /// Blocks pleaseFlip reversals for one second of scaled time. Overlapping calls each clear the
    /// flag when their own second ends.
    /// </summary>
    IEnumerator DontTurnBack()
    {
        dontTurnBack = true;
        yield return new WaitForSeconds(1f);
        dontTurnBack = false;
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.gameObject.tag == "Player")
        {
            if (state == EnemyState.Chase || state == EnemyState.Scatter)
            {
                SingletonController.Instance.stopWhoosh();
                // lives is checked before the decrement, so 1 here means this hit takes the last
                // life.
                if (PlayerController.lives == 1){
                    SingletonController.Instance.startPlayerLoss();
                }
                else {
                    SingletonController.Instance.startPlayerDeath();
                }

                player.transform.rotation = Quaternion.Euler(0, 0, 0); 

                PlayerController.lives -= 1;
                livesText.text = "Lives:" + PlayerController.lives;
                StartCoroutine(SingletonController.Instance.makePlayerDie());

                // Refetched in case the death handling replaced the player's components. The ghost
                // then returns to its start tile.
                playerRB = player.GetComponent<Rigidbody2D>();
                playercont = player.GetComponent<PlayerController>();
                playercont.resetItemImage();
                transform.position = new Vector3(-1.5f, -3.5f, 0);
            }
            else if (state == EnemyState.Frightened)
            {
                // Touching the player while Eaten does nothing. A frightened ghost scores the
                // current ghostPoints, becomes Eaten and heads home at speed 10.
                playercont.incrScore(ghostPoints);
                state = EnemyState.Eaten;
                enemyAnimator.SetBool("IsEaten", true);
                enemyAnimator.SetBool("InFrightened", false);
                enemyAnimator.SetBool("InFrightenedLate", false);
                movespeed = 10f;

                StartCoroutine(SingletonController.Instance.showScoreGained(incscoreText, ghostPoints));
                ghostPoints *= 2;
            }
        }


    }

    /// <summary>
    /// Pauses the Chase/Scatter schedule and, unless the ghost is Eaten, makes it Frightened at
    /// speed 2. It reverses the ghost at once, plays 10 s of the frightened animation and 2.5 s of
    /// the late animation, then restores Chase and clears the shared flags.
    /// </summary>
    public IEnumerator EnterFrightened()
    {   
        pauseScatterChase = true;
        if (state != EnemyState.Eaten)
         {
            state = EnemyState.Frightened;
            movespeed = 2f;
            turnThreshold = 0.03f;
         }
        // Ghosts on the pen column at rows y=-3.5 and y=-4.5 are not reversed.
        if (Mathf.Round(transform.position.x - 0.5f) == -2 && (Mathf.Round(transform.position.y - 0.5f) == -4 || Mathf.Round(transform.position.y - 0.5f) == -5))
        {
            pleaseFlip = false;
        }
        else
        {
            pleaseFlip = true;
        }


        if (pleaseFlip && !dontTurnBack && state != EnemyState.Eaten)
        {
            pleaseFlip = false;
            rb.velocity = -rb.velocity;
            prevAnsDir = (prevAnsDir + 2) % 4;
            enemyAnimator.SetInteger("Dir", prevAnsDir);
        }




        enemyAnimator.SetBool("InFrightened", true);
        enemyAnimator.SetBool("InFrightenedLate", false);
        // These waits use scaled time, so a pause that sets the time scale to 0 stretches the
        // frightened period.
        yield return new WaitForSeconds(10f);
        enemyAnimator.SetBool("InFrightenedLate", true);
        yield return new WaitForSeconds(2.5f);
        enemyAnimator.SetBool("InFrightened", false);
        enemyAnimator.SetBool("InFrightenedLate", false);
        pleaseFlip = false;

        if (state != EnemyState.Eaten)
        {
            state = EnemyState.Chase;
            movespeed = 3f;
            turnThreshold = 0.05f;
        }
        // Resets shared statics, so the first ghost to finish clears qFrightened and ghostPoints
        // for all ghosts.
        pauseScatterChase = false;
        qThisFrightened = false;
        qFrightened = false;
        ghostPoints = 200;
        SingletonController.Instance.stopSirens();
        SingletonController.Instance.startWhoosh();
        player.GetComponent<Animator>().SetLayerWeight(1, 0f);
    }

    /// <summary>
    /// Keeps canLeave false for a per-ghost delay: Pinky 5 s, Inky 15 s, Clyde 30 s, any other name
    /// 0.1 s.
    /// </summary>
    IEnumerator QueueLeave(){
        canLeave = false;
        float time = 0.1f;
        if(ghostName == "Pinky"){
            time = 5.0f;
        }
        else if(ghostName == "Inky"){
            time = 15.0f;
        }
        else if(ghostName == "Clyde"){
            time= 30.0f;
        }

        yield return new WaitForSeconds(time);
        canLeave = true;

    }

    /// <summary>
    /// Runs four rounds of Chase for 5 s, Scatter for 20 s (10 s from the third round), then Chase
    /// for 40 s, and ends in Chase. Each switch raises pleaseFlip, and an Eaten ghost keeps its
    /// state.
    /// </summary>
    IEnumerator ScatterChaseStates(){
        int i=0;
        while (i < 4)
        {
            if (state != EnemyState.Eaten)
            {
                state = EnemyState.Chase;
            }
            yield return new WaitForSeconds(5);
            // The wait itself runs even during a frightened period. Only the switch after it is
            // held back until pauseScatterChase clears.
            while (pauseScatterChase) { yield return null; }
            int chaseTimer = 20;
            if (i >= 2)
            {
                chaseTimer = 10;
            }

            if (state != EnemyState.Eaten)
            {
                state = EnemyState.Scatter;
            }
            pleaseFlip = true;

            yield return new WaitForSeconds(chaseTimer);
            while (pauseScatterChase) { yield return null; }

            if (state != EnemyState.Eaten)
            {
                state = EnemyState.Chase;
            }
            pleaseFlip = true;

            yield return new WaitForSeconds(40);
            while (pauseScatterChase) { yield return null; }
            
            i++;
        }
    }

}
