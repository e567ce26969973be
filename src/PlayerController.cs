/*
 * Drives the player in each load of the Game scene: it reads WASD and mouse input, moves a clamped
 * on-screen cursor that sets the look direction, swings the sword, and handles pausing, damage
 * feedback, death and the ending sequence. Awake's steps depend on their order: it copies health
 * from GameManager, then calls InitializeGame so the rooms exist before the spawn position is
 * read, then resets the pause state. Update turns input into wishdir, and FixedUpdate turns
 * wishdir plus knockback into rigidbody velocity. Touching an Exit reloads the scene for the next
 * room, while the Final Exit plays a closing sequence and returns to the menu.
 */
using Cinemachine;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.Events;
using UnityEngine.Audio;
using TMPro;
using System.Collections;

public class PlayerController : Character
{
    public static PlayerController Instance;

    public RectTransform cursor;
    public Sword sword;
    public RectTransform hearts;
    public ParticleSystem heartPop;
    public FrameAnimator animator;
    public GameObject pauseMenu, restartingTip;
    public TextMeshProUGUI resolutionText;
    public ButtonGroup pauseMenuMainButtonGroup;
    public ButtonGroup pauseMenuSettingsButtonGroup;
    public PostProcessVolume volume;
    public AudioMixer master;
    public AudioSource footsteps;
    public AudioClip[] hurtSounds;
    public AudioClip death;
    public AudioClip[] meleeHitSounds;
    public float teleportDistance;
    public float teleportRate;
    public float iFramesDuration;
    public float lowpassHoldDuration;
    public float lowpassFadeDuration;


    DepthOfField depthOfField;
    [System.NonSerialized] public bool lockInput;

    protected override void Awake() 
    {
        base.Awake();
        
        // This is overwritten on every scene load, because each load creates a new player.
        Instance = this;
        volume.profile.TryGetSettings(out depthOfField);
        // The mixer outlives the scene, so a cutoff left low by an interrupted DoLowpassEffect is
        // reset here.
        master.SetFloat("Lowpass Cutoff", 22000f);
        footsteps.Play();

        baseHealth = GameManager.Instance.playerBaseHealth;
        health = baseHealth;
        // Hearts past the base health are hidden; with baseHealth 3, only children 0 to 2 stay
        // visible.
        foreach (Transform heart in hearts)
            if (heart.GetSiblingIndex() >= baseHealth)
                heart.gameObject.SetActive(false);

        GameManager.Instance.InitializeGame();
        transform.position = GameManager.Instance.GetSpawnPosition();
        // Time.timeScale, the listener pause and the cursor lock are global, so they are reset in
        // case the previous scene ended while paused.
        Resume();
    }

    void Update()
    {
        if (!dead)
        {
            if (!lockInput)
            {
                wishdir = new Vector2((Input.GetKey(KeyCode.D) ? 1f : 0f) - (Input.GetKey(KeyCode.A) ? 1f : 0f), (Input.GetKey(KeyCode.W) ? 1f : 0f) - (Input.GetKey(KeyCode.S) ? 1f : 0f));
                // Normalizing keeps diagonal input such as (1, 1) at the same speed as a single
                // key.
                wishdir.Normalize();

                {
                    Vector2 mouseMovement = Vector2.right * Input.GetAxisRaw("Mouse X") + Vector2.up * Input.GetAxisRaw("Mouse Y");
                    cursor.anchoredPosition += mouseMovement * GameManager.Instance.mouseSensitivity;
                    // The cursor's anchored position is kept within ±960 horizontally and ±540
                    // vertically.
                    Vector2 maximumAnchor = new Vector2(960, 540);
                    float clampedX = Mathf.Clamp(cursor.anchoredPosition.x, -maximumAnchor.x, maximumAnchor.x);
                    float clampedY = Mathf.Clamp(cursor.anchoredPosition.y, -maximumAnchor.y, maximumAnchor.y);
                    cursor.anchoredPosition = new Vector2(clampedX, clampedY);
                    // The look direction runs from the player to the world point under the cursor,
                    // and the cursor is rotated to point along it.
                    lookDirection = Camera.main.ScreenToWorldPoint(cursor.position) - transform.position;
                    lookDirection.Normalize();
                    cursor.localRotation = Quaternion.Euler(0, 0, Mathf.Atan2(lookDirection.y, lookDirection.x) * Mathf.Rad2Deg);

                    // Clicks still register while paused, so this flag stops menu clicks from
                    // starting a swing.
                    if (!GameManager.Instance.gamePaused)
                        if (Input.GetMouseButtonDown(0) && sword.ReadyToUse())
                            sword.StartCoroutine(sword.Swing());
                }
            }
            else
                wishdir = Vector2.zero;

            spriteRenderer.flipX = Camera.main.ScreenToWorldPoint(cursor.position).x < transform.position.x;

            // The thresholds 0.3 and 0.05 differ, so a volume between them matches neither branch
            // and no new fade starts.
            if (rigidbody.velocity.magnitude < 1 && footsteps.volume > 0.3f)
                StartCoroutine(footsteps.Fade(0.35f, 0f, 0.1f));
            else if (rigidbody.velocity.magnitude >= 1 && footsteps.volume < 0.05f)
                StartCoroutine(footsteps.Fade(0f, 0.35f, 0.1f));
        }
        else
        {
            wishdir = Vector2.zero;
            footsteps.volume = 0;
        }
        
        DoKnockbackRecovery();
        SetAnimationState();

        // Escape closes an open pause menu, but opening one is refused while input is locked, as
        // it is during the ending.
        if (Input.GetKeyDown(KeyCode.Escape))
            if (pauseMenu.activeInHierarchy)
                Resume();
            else if (!lockInput)
                Pause();
    }

    void FixedUpdate()
    {
        // Knockback is added on top of the input velocity, and once the player is dead only
        // knockback moves the body.
        if (!dead)
            rigidbody.velocity = wishdir * moveSpeed + knockback;
        else
            rigidbody.velocity = knockback;
    }

    void OnTriggerEnter2D(Collider2D collider)
    {
        // ChangeRoomIndex reloads the scene, so this object is destroyed and a new player spawns
        // in the next room.
        if (collider.gameObject.tag == "Exit")
            GameManager.Instance.ChangeRoomIndex(1);
        else if (collider.gameObject.tag == "Final Exit")
            StartCoroutine(FinalResolution());
    }

    IEnumerator FinalResolution()
    {
        // Locking input also blocks pausing, which would set timeScale to 0 and stall the waits
        // below.
        lockInput = true;
        yield return GameManager.Instance.Fade(Color.white, FadeType.Out, 2f);

        string resolutionString = "You are free";
        // One character is appended every 0.15 s, after whatever resolutionText already holds.
        for (int i = 0; i < resolutionString.Length; i++)
        {
            resolutionText.text += resolutionString[i];
            yield return new WaitForSeconds(0.15f);
        }
        yield return new WaitForSeconds(2f);

        float timePassed = 0f;
        float duration = 3f;
        while (timePassed < duration)
        {
            // The text's alpha falls from 1 to 0 over 3 s while its colour is kept.
            resolutionText.color = new Color(resolutionText.color.r, resolutionText.color.g, resolutionText.color.b, 1 - timePassed / duration);

            timePassed += Time.deltaTime;
            yield return null;
        }

        yield return new WaitForSeconds(3f);

        GameManager.Instance.ambience.Stop();
        GameManager.Instance.wakingUp.Stop();
        GameManager.Instance.mainTheme.Stop();

        UnityEngine.SceneManagement.SceneManager.LoadScene("Menu");
    }

    /// <summary>
    /// This is true once 1/useRate seconds have passed since lastUseTime; for example, useRate 2
    /// needs 0.5 s.
    /// </summary>
    bool ReadyToUse(float lastUseTime, float useRate) => Time.time - (1 / useRate) >= lastUseTime;

    public override void TakeDamage(int amount, Vector2 impactDirection, float knockbackAmount)
    {
        // The pop is placed with the health from before the damage: with health 3, x is -2.1875 +
        // 2 × 0.25 = -1.6875.
        heartPop.GetComponent<RectTransform>().anchoredPosition = new Vector2(-2.1875f + (health - 1) * 0.25f, 1.15625f);
        heartPop.Play();

        base.TakeDamage(amount, impactDirection, knockbackAmount);

        // This reads health after base.TakeDamage has lowered it, so a drop from 3 to 2 hides the
        // child at index 2, the third heart.
        hearts.GetChild(health).gameObject.SetActive(false);
        if (!dead)
        {
            StartCoroutine(ActivateIFrames());
            StartCoroutine(DoLowpassEffect());
            AudioManager.PlayOneShot(hurtSounds[Random.Range(0, hurtSounds.Length)]);
        }
    }

    protected override void Die()
    {
        base.Die();
        animator.SetAnimationState("Dead", true);
        cursor.gameObject.SetActive(false);
        sword.gameObject.SetActive(false);
        restartingTip.SetActive(true);
        AudioManager.PlayOneShot(death);
    }

    IEnumerator ActivateIFrames()
    {
        // The detector object stays inactive for iFramesDuration seconds and is then reactivated.
        projectileDetector.SetActive(false);
        yield return new WaitForSeconds(iFramesDuration);
        projectileDetector.SetActive(true);
    }

    IEnumerator DoLowpassEffect()
    {
        // The cutoff drops to 200, holds for lowpassHoldDuration, then rises linearly back to
        // 22000; halfway through the rise it is 11100.
        master.SetFloat("Lowpass Cutoff", 200f);
        yield return new WaitForSeconds(lowpassHoldDuration);

        float timePassed = 0f;
        while (timePassed < lowpassFadeDuration)
        {
            float percentComplete = timePassed / lowpassFadeDuration;
            master.SetFloat("Lowpass Cutoff", Mathf.Lerp(200f, 22000f, percentComplete));

            timePassed += Time.deltaTime;
            yield return null;
        }

        // The final value is set exactly here, because the loop stops before percentComplete
        // reaches 1.
        master.SetFloat("Lowpass Cutoff", 22000f);
    }

    public override IEnumerator DamageTakenEffect()
    {
        // The white silhouette shows for 0.1 s, then the sprite blinks off and on five times in
        // 0.1 s steps, about 1.2 s in all.
        CameraController.Instance.AddTrauma(0.4f);
        FreezeManager.FreezeGame(0.1f);
        spriteRenderer.material = ReferenceManager.whiteSilhouette;
        yield return new WaitForSeconds(0.1f);

        spriteRenderer.material = ReferenceManager.spritesDefault;
        yield return new WaitForSeconds(0.1f);

        for (int i = 0; i < 5; i++)
        {
            spriteRenderer.enabled = false;
            yield return new WaitForSeconds(0.1f);

            spriteRenderer.enabled = true;
            yield return new WaitForSeconds(0.1f);
        }
    }

    void SetAnimationState()
    {
        if (!dead)
        {
            // Checking dead keeps Idle or Run from replacing the Dead animation set in Die.
            if (wishdir == Vector2.zero)
                animator.SetAnimationState("Idle");
            else
                animator.SetAnimationState("Run");
        }
    }

    public void Pause()
    {
        GameManager.Instance.gamePaused = true;
        Cursor.lockState = CursorLockMode.None;
        // With timeScale at 0, WaitForSeconds and coroutines driven by deltaTime stop advancing
        // until Resume.
        Time.timeScale = 0;
        AudioListener.pause = true;

        ToggleDepthOfField(true);

        pauseMenu.SetActive(true);
        pauseMenuMainButtonGroup.OpenGroup();
    }

    public void Resume()
    {
        GameManager.Instance.gamePaused = false;
        Cursor.lockState = CursorLockMode.Locked;
        Time.timeScale = 1;
        AudioListener.pause = false;

        ToggleDepthOfField(false);

        // The main group is reactivated and the settings group hidden, so the next Pause opens on
        // the main buttons.
        pauseMenuMainButtonGroup.gameObject.SetActive(true);
        pauseMenuMainButtonGroup.CloseGroup();
        pauseMenuSettingsButtonGroup.CloseGroup();
        pauseMenuSettingsButtonGroup.gameObject.SetActive(false);
        pauseMenu.SetActive(false);
    }

    public void Exit()
    {
        // Resume runs first, so timeScale and the listener pause are restored before the menu
        // loads.
        Resume();
        GameManager.Instance.ExitGame();
    }

    void ToggleDepthOfField(bool enabled) => depthOfField.enabled.value = enabled;
}
