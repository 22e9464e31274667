/*
 * Plays a full-screen bubble particle effect while loading a scene by build index, as a persistent
 * singleton kept inactive between transitions. StartTransition activates the object and runs a
 * coroutine that holds the async load, emits bubbles for fillDuration, then lets the scene
 * activate. Once loading completes, the remaining bubbles are popped over clearDuration, the
 * object deactivates, the game is resumed and pooled one-shot sounds are stopped. Waits use
 * unscaled time and the particles are switched to unscaled time for the run, so the sequence
 * advances even when Time.timeScale is zero.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// BubbleTransitionManager
/// - Instantiate and control a ParticleSystem on a Canvas Screen Space Overlay
/// - Place the ParticleSystem as a child of the Canvas so it fills the screen.
/// - Call StartTransition(sceneIndex) to play a bubble fill-then-clear transition while loading scene asynchronously.
/// </summary>
public class BubbleTransitionManager : MonoBehaviour
{
    public static BubbleTransitionManager Instance { get; private set; }

    [Header("Transition Settings")]
    [SerializeField, Tooltip("Duration spent spawning bubbles to cover the screen (unscaled).")]
    private float fillDuration = 0.5f;
    [SerializeField, Tooltip("Particles per second during fill.")]
    private float fillEmissionRate = 200f;
    [SerializeField, Tooltip("Duration (unscaled) over which all existing particles are popped.")]
    private float clearDuration = 1.0f;
    [SerializeField, Range(0f, 1f), Tooltip("Randomness in popping distribution.")]
    private float randomness = 0.3f;

    [SerializeField, Tooltip("The Particle System component configured to fill the screen (child of this Canvas).")]
    private ParticleSystem transitionBubbles;

    /// <summary>
    /// Emission is turned off and the object deactivated so bubbles appear only during a
    /// transition; without an assigned particle system, Awake returns before doing either.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);

            if (transitionBubbles == null)
            {
                Debug.LogError("Transition Bubbles ParticleSystem not assigned.");
                return;
            }

            var em = transitionBubbles.emission;
            em.enabled = false;

            gameObject.SetActive(false);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public void StartTransition(int sceneIndex)
    {
        // An active object means a transition is already running, so overlapping calls are
        // ignored; activation has to come first because a coroutine cannot start on an inactive
        // GameObject.
        if (gameObject.activeInHierarchy) return;

        gameObject.SetActive(true);

        StartCoroutine(TransitionRoutine(sceneIndex));
    }

    private IEnumerator TransitionRoutine(int sceneIndex)
    {
        var main = transitionBubbles.main;
        // The particle system's own time setting is saved here and restored at the end, so the
        // switch to unscaled time lasts only for the transition.
        bool prevUseUnscaled = main.useUnscaledTime;
        main.useUnscaledTime = true;

        AsyncOperation asyncLoad = SceneManager.LoadSceneAsync(sceneIndex);
        // With activation held, the scene loads in the background while the screen fills; isDone
        // stays false until activation is allowed.
        asyncLoad.allowSceneActivation = false;

        var emission = transitionBubbles.emission;
        emission.rateOverTime = fillEmissionRate;
        emission.enabled = true;

        AudioManager.Instance.Play("BubbleTransition");

        if (!transitionBubbles.isPlaying)
        {
            transitionBubbles.Play();
            Debug.Log("Playing bubble transition SFX.");
        }

        // Emission runs for fillDuration seconds; with the defaults, 0.5 s at 200 per second,
        // about 100 bubbles are emitted.
        yield return new WaitForSecondsRealtime(fillDuration);

        emission.enabled = false;

        // Activation is released only after the fill, so the scene swap happens behind the
        // bubbles, and the loop waits until it completes.
        asyncLoad.allowSceneActivation = true;
        while (!asyncLoad.isDone)
        {
            yield return null;
        }

        yield return null;

        // StopEmitting leaves the live particles in place so TimedPopRoutine_Unscaled can remove
        // them gradually.
        transitionBubbles.Stop(false, ParticleSystemStopBehavior.StopEmitting);

        yield return StartCoroutine(TimedPopRoutine_Unscaled());

        yield return null;

        main.useUnscaledTime = prevUseUnscaled;
        gameObject.SetActive(false);
        GameController.instance.ResumeGame();
        AudioManager.Instance.StopAllOneShotSFX();
    }

    /// <summary>
    /// Pops particles so the live count falls roughly linearly from its starting value to zero over
    /// clearDuration, then removes any that remain.
    /// </summary>
    private IEnumerator TimedPopRoutine_Unscaled()
    {
        float elapsed = 0f;
        int initialCount = transitionBubbles.particleCount;
        // With nothing to pop or a non-positive duration the routine ends at once.
        if (initialCount == 0 || clearDuration <= 0f)
            yield break;

        ParticleSystem.Particle[] particles = null;

        while (elapsed < clearDuration)
        {
            int count = transitionBubbles.particleCount;
            if (count == 0) break;

            // The buffer is reused across frames and reallocated only when the particle count
            // outgrows it.
            if (particles == null || particles.Length < count)
                particles = new ParticleSystem.Particle[count];

            count = transitionBubbles.GetParticles(particles);

            float elapsedFrac = Mathf.Clamp01(elapsed / clearDuration);
            // For example, with 200 particles at the start and a quarter of clearDuration elapsed,
            // the target is 150 left alive.
            int desiredRemaining = Mathf.RoundToInt(initialCount * (1f - elapsedFrac));

            if (randomness > 0f && desiredRemaining > 0)
            {
                // randFactor lies between minus and plus half of randomness; at 0.3 a target of
                // 150 becomes anything from about 128 to 172, clamped to the current count.
                float randFactor = (Random.value - 0.5f) * randomness;
                desiredRemaining = Mathf.Clamp(Mathf.RoundToInt(desiredRemaining * (1f + randFactor)), 0, count);
            }

            // The last frame before the duration runs out targets zero so the count reaches none
            // on schedule.
            if (elapsed + Time.unscaledDeltaTime >= clearDuration)
                desiredRemaining = 0;

            int numToKill = Mathf.Clamp(count - desiredRemaining, 0, count);

            if (numToKill > 0)
            {
                for (int i = 0; i < numToKill; i++)
                {
                    // Indices are drawn at random with replacement; a zero remainingLifetime makes
                    // the system drop that particle once SetParticles writes the buffer back.
                    int idx = Random.Range(0, count);
                    particles[idx].remainingLifetime = 0f;
                }

                transitionBubbles.SetParticles(particles, count);
            }

            elapsed += Time.unscaledDeltaTime;
            yield return null;
        }

        // Whatever survives the timed loop is removed here in one pass.
        int finalCount = transitionBubbles.particleCount;
        if (finalCount > 0)
        {
            if (particles == null || particles.Length < finalCount)
                particles = new ParticleSystem.Particle[finalCount];

            finalCount = transitionBubbles.GetParticles(particles);
            for (int i = 0; i < finalCount; i++)
                particles[i].remainingLifetime = 0f;

            transitionBubbles.SetParticles(particles, finalCount);
        }
    }
}
