/*
 * Moves the player tile by tile from keyboard input, turning only when aligned with a tile centre
 * and stopping at walls. It clears pellet and power-up tiles, collects items, and keeps the shared
 * static score and lives. Items change speed, turn threshold, light radius and animation layers.
 * The sword frightens the ghosts through EnemyController's static and per-ghost flags and briefly
 * freezes all movement. A level is won when all pellets and power-ups are gone (level1) or when
 * the player reaches the exit tile holding the key. Losing the last life loads scene 0.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.Tilemaps;
using UnityEngine.UIElements;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering.Universal;

public class PlayerController : MonoBehaviour
{
    [SerializeField] TextMeshProUGUI scoreText;
    Rigidbody2D rb;
    public Animator anim;

    [SerializeField] Tilemap tileMapColliderPellet;
    [SerializeField] Tilemap tileMapColliderPowerup;
    [SerializeField] Tilemap tileMapColliderWalls;
    [SerializeField] TileBase pellet;
    [SerializeField] TileBase powerup;

    /// <summary>
    /// Static, so one value is shared across instances. Start resets it, and numDig reads it.
    /// </summary>
    static int score;
    public static int lives;
    bool winIsStarted;

    public enum Item {None, Sword, Boots, Torch}
    public Item currItem;

    [SerializeField] UnityEngine.UI.Image itemImage;
    [SerializeField] Sprite bootSprite;
    [SerializeField] Sprite swordSprite;
    [SerializeField] Sprite torchSprite;

    
    /// <summary>
    /// Holds four ghosts found by tag, and useSword walks all of them.
    /// </summary>
    private EnemyController[] enemyControllers = new EnemyController[4];

    [SerializeField] bool level1;
    [SerializeField] SpriteRenderer blank;
    bool hasKey;

    [SerializeField] public UnityEngine.Experimental.Rendering.Universal.Light2D light;


    void Start()
    {   
        Time.timeScale = 1f;
        hasKey = false;
        if (!level1) { itemImage.sprite = blank.sprite; }
        lives = 3;
        score = 0;
        rb = GetComponent<Rigidbody2D>();
        for (int i=0;i<4;i++) {
            // Requires at least four objects tagged Enemy, and only the first four returned are
            // used.
            enemyControllers[i] = GameObject.FindGameObjectsWithTag("Enemy")[i].GetComponent<EnemyController>();
        }
        winIsStarted = false;
        StartCoroutine(makeFootsteps());
        currItem = Item.None;
    }


    /// <summary>
    /// Alignment tolerance for turning. Boots raise it to 0.1, and the torch, the sword outside
    /// level1 and resetStats restore 0.07.
    /// </summary>
    public float turnThreshold = 0.07f;
    public float movespeed = 3f;
    bool usePressed;
    void Update()
    {
        // Key-down lasts one rendered frame, which may have no fixed step; it is kept for the next.
        usePressed |= Input.GetKeyDown(KeyCode.E);
    }
    void FixedUpdate()
    {
        // On level1 no item is ever stored, so E does nothing there. Otherwise the held item is
        // used and then cleared.
        if (usePressed)
        {
            usePressed = false;
            if (currItem == Item.Sword) {
                useSword();
            }
            else if(currItem == Item.Torch){
                useTorch();
            }
            else if(currItem == Item.Boots){
                useBoots();
            } 
            
            resetItemImage();
        }

        if (SingletonController.isMove)
        {
            if (rb.velocity.x == 0)
            {
                // As with the ghosts, a vertically moving player is pulled to the column centre
                // x.5, and the next check does the same for rows.
                transform.position = new Vector2(Mathf.Round(transform.position.x + 0.5f) - 0.5f, transform.position.y);
            }
            if (rb.velocity.y == 0)
            {
                transform.position = new Vector2(transform.position.x, Mathf.Round(transform.position.y + 0.5f) - 0.5f);
            }
            // Input is checked in the order up, left, down, right, so the first key that passes
            // wins. Vertical turns need column alignment, and horizontal turns need row alignment.
            if ((Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.UpArrow)) && XCloseToInt() && !WallInFront(Vector2.up))
            {
                rb.velocity = Vector2.up * movespeed;
                anim.SetInteger("Dir", 0);
            }
            else if ((Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow)) && YCloseToInt() && !WallInFront(Vector2.left))
            {
                rb.velocity = Vector2.left * movespeed;
                anim.SetInteger("Dir", 1);
            }
            else if ((Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.DownArrow)) && XCloseToInt() && !WallInFront(Vector2.down))
            {
                rb.velocity = Vector2.down * movespeed;
                anim.SetInteger("Dir", 2);
            }
            else if ((Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow)) && YCloseToInt() && !WallInFront(Vector2.right))
            {
                rb.velocity =  Vector2.right * movespeed;
                anim.SetInteger("Dir", 3);
            }
            else if (rb.velocity != new Vector2(0, 0) && WallInFront(rb.velocity))
            {
                rb.velocity = new Vector2(0, 0);
            }

            if (rb.velocity == new Vector2(0, 0))
            {
                anim.SetBool("IsMoving", false);
            }
            else
            {
                anim.SetBool("IsMoving", true);
            }


        }
        else
        {
            rb.velocity = new Vector2(0, 0);
            
        }

        // This condition holds on every step while lives is 0, so a death coroutine is started on
        // each of those steps.
        if (lives == 0)
        {
            StartCoroutine(waitforDeathAnimation());
        }

        // Level 1 is won once neither tilemap holds a pellet or power-up tile. winIsStarted makes
        // this fire once.
        if (level1 && !(tileMapColliderPellet.ContainsTile(pellet) || tileMapColliderPowerup.ContainsTile(powerup)) && !winIsStarted){
            SingletonController.Instance.stopSirens();
            winIsStarted = true;
            StartCoroutine(waitforWinAnimation());
        }

        // The other level is won on the tile at (-3.5, 8.5), and only while holding the key.
        if (!level1 && Mathf.Round(transform.position.x - 0.5f) == -4 && Mathf.Round(transform.position.y - 0.5f) == 8 && hasKey && !winIsStarted){
            SingletonController.Instance.stopSirens();
            winIsStarted = true;
            StartCoroutine(waitforWinAnimation());
        }



    }


    /// <summary>
    /// Plays a footstep about six times a second while moving. It uses scaled time, so it stops
    /// while the time scale is 0.
    /// </summary>
    public IEnumerator makeFootsteps(){
        while(true){
            yield return new WaitForSeconds(0.1666f);
            if (rb.velocity != new Vector2(0, 0))
            {
                SingletonController.Instance.startFootstep();
            }
        }
    }


    public IEnumerator waitforDeathAnimation() //Death
    {   
        yield return new WaitForSeconds(3f);
        SceneManager.LoadScene(0);
    }

    public IEnumerator waitforWinAnimation() //Win
    {   
        // Freezes scaled time, which is why the wait below uses real time.
        Time.timeScale = 0f;
        if (!level1) {
            // Clears the wall tile at cell (-4, 9) on the non-level1 map.
            tileMapColliderWalls.SetTile(new Vector3Int(-4, 9, 0), null);
        }

        SingletonController.isMove = false;

        SingletonController.Instance.startWinNoise();
        anim.SetBool("IsWin", true);

        yield return new WaitForSecondsRealtime(2.5f);
        if (level1){
            // Level 1 leads to scene 2, and the other level returns to scene 0.
            SceneManager.LoadScene(2); 
        }
        else {
            SceneManager.LoadScene(0);
        }
    }

    public static bool FastApprox(float a, float b, float thres)
    {
        var dis = a < b ? b - a : a - b;
        return dis <= thres;
    }


    public bool XCloseToInt()
    {
        return FastApprox(Mathf.Round(transform.position.x-0.5f), transform.position.x - 0.5f, turnThreshold);
    }
    public bool YCloseToInt()
    {
        return FastApprox(Mathf.Round(transform.position.y - 0.5f), transform.position.y - 0.5f, turnThreshold);
    }
    public bool WallInFront(Vector2 dir)
    {
        // The probe has no layer mask, so the first collider hit decides. Only a tag containing
        // Wall counts as blocking.
        RaycastHit2D hit = Physics2D.Raycast(transform.position, dir, 0.5f);
        if (hit.collider != null && hit.collider.tag.Contains("Wall"))
        {
            return true;
        }
        return false;
    }



    void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.gameObject.tag == "Powerup")
        {
            Vector2 position = transform.position;
            // Flooring the position gives the cell, e.g. (2.5, -3.5) gives cell (2, -4).
            tileMapColliderPowerup.SetTile(new Vector3Int(Mathf.FloorToInt(position.x), Mathf.FloorToInt(position.y), 0), null);
            incrScore(50);
            // On level1 a power-up frightens the ghosts at once. Elsewhere it becomes the held
            // sword.
            if (level1) {
                useSword();
            } else {
                itemImage.sprite = swordSprite;
                itemImage.SetNativeSize();
                itemImage.transform.localScale = new Vector3(0.3f, 0.3f, 1f);
                setItem(Item.Sword);
            }
        }

        if (collision.gameObject.tag == "Pellets")
        {
            SingletonController.Instance.startWakaNoise();
            Vector2 position = transform.position;
            tileMapColliderPellet.SetTile(new Vector3Int(Mathf.FloorToInt(position.x), Mathf.FloorToInt(position.y), 0), null);
            incrScore(10);
        }

        if (collision.gameObject.tag == "Boots")
        {
            itemImage.sprite = bootSprite;
            itemImage.SetNativeSize();
            itemImage.transform.localScale = new Vector3(0.3f, 0.3f, 1f);
            Destroy(collision.gameObject);
            incrScore(50);
            setItem(Item.Boots);
        }

        if (collision.gameObject.tag == "Torch")
        {
            itemImage.sprite = torchSprite;
            itemImage.SetNativeSize();
            itemImage.transform.localScale = new Vector3(0.3f, 0.3f, 1f);
            Destroy(collision.gameObject);
            incrScore(50);
            setItem(Item.Torch);
        }

        if (collision.gameObject.tag == "Key")
        {
            Destroy(collision.gameObject);
            hasKey = true;
        }

        


    }
    /// <summary>
    /// Restores base speed, threshold and light outside level1. The ghosts call it during their
    /// goToSpawn reset.
    /// </summary>
    public void resetStats(){
        if(!level1){
                movespeed = 3;
                turnThreshold = 0.07f;
                light.pointLightInnerRadius = 2f;
                light.pointLightOuterRadius = 4f;
        }
    }

    /// <summary>
    /// The item already held is used up before it is replaced, e.g. picking up the torch while
    /// holding boots first applies the boots.
    /// </summary>
    public void setItem(Item newItem){
        if (currItem == Item.Boots){
            useBoots();
        } else if (currItem == Item.Sword) {
            useSword();
        } else if (currItem == Item.Torch) {
            useTorch();
        }
        currItem = newItem;
    }

    public void useBoots () {
        light.pointLightInnerRadius = 3f;
        light.pointLightOuterRadius = 5f;
        anim.SetLayerWeight(1, 0f); // Full Layer
        anim.SetLayerWeight(2, 1f); // Boots Layer
        anim.SetLayerWeight(3, 0f); // Torch Layer
        movespeed = 5f;
        turnThreshold = 0.1f;
    }
    public void useSword () {
        if(!level1){
                light.pointLightInnerRadius = 2f;
                light.pointLightOuterRadius = 4f;
                movespeed = 3;
                turnThreshold = 0.07f;
        }

        // Stops each ghost's running frightened period and clears its qThisFrightened, so every
        // ghost answers the new qFrightened with a full 12.5-second period.
        foreach (EnemyController enemyController in enemyControllers) {
            if (enemyController.frightenedCoroutineStorer != null){
                enemyController.StopCoroutine(enemyController.frightenedCoroutineStorer);
                enemyController.qThisFrightened = false;
            }
        }

        EnemyController.qFrightened = true;

        

        SingletonController.Instance.stopWhoosh();
        SingletonController.Instance.startSwipe();
        StartCoroutine(waitForSwordSound());
    }

    public void useTorch () {
        movespeed = 3;
        turnThreshold = 0.07f;
        anim.SetLayerWeight(1, 0f); // Full Layer
        anim.SetLayerWeight(2, 0f); // Boots Layer
        anim.SetLayerWeight(3, 1f); // Torch Layer
        light.pointLightInnerRadius = 5f;
        light.pointLightOuterRadius = 7f;
    }

    /// <summary>
    /// Shows the sword layer and sets isMove false for one scaled second, which stops the player
    /// and every ghost, then resumes movement and sirens.
    /// </summary>
    public IEnumerator waitForSwordSound(){

        SingletonController.Instance.stopSirens();

        anim.SetLayerWeight(1, 1f); // only sword layer
        anim.SetLayerWeight(2, 0f); // Boots Layer
        anim.SetLayerWeight(3, 0f); // Torch Layer

        anim.SetBool("IsMoving", false);
        SingletonController.isMove = false;


        yield return new WaitForSeconds(1);
        SingletonController.isMove = true;
        SingletonController.Instance.startSirens();
    }

    public void incrScore(int incr)
    {
        score += incr;
        scoreText.text = "";
        // Pads to six digits, e.g. 1230 has 4 digits and gets two zeros for 001230. Scores of six
        // or more digits get no padding.
        for (int i = 0; i < 6 - numDig(); i++)
        {
            scoreText.text += "0";
        }
        scoreText.text += score;
    }
    /// <summary>
    /// Counts the decimal digits of the shared score. The count is 0 when the score is 0.
    /// </summary>
    public static int numDig()
    {
        int orScore = score;
        int numDig = 0;
        while (orScore > 0)
        {
            orScore /= 10;
            numDig++;
        }
        return numDig;
    }

    /// <summary>
    /// Does nothing on level1. Elsewhere it drops the held item and blanks the icon, and the ghosts
    /// also call it when the player loses a life.
    /// </summary>
    public void resetItemImage(){
        if(!level1){
            currItem = Item.None;
            itemImage.sprite = blank.sprite;
        }
    }
}
