/*
 * Holds five fixed difficulty levels and moves through them as the score crosses each level's
 * threshold, switching the looping level music on one shared AudioSource. GameController drives it
 * through SetStart and SetGameOver, and SetStart(true) also arms a one-off start jingle that plays
 * before the first level's music. GameController's Spawn reads the current level's spawn interval
 * and MeerkatController reads its speed. Once gameOver is seen, all sound stops and the shared
 * source is disabled, which silences later level music because Level plays only on an enabled
 * source.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class LevelControl : MonoBehaviour
{
    /// <summary>
    /// Settings for one level with getters; every subclass holds the same AudioSource, so playing
    /// one level's clip replaces whatever clip that source held.
    /// </summary>
    public abstract class Level
    {
        protected float mass;
        protected float speed;
        protected float torque;
        protected float eggsRandomMinSec;
        protected float eggsRandomMaxSec;
        protected float maxScore;
        protected AudioClip impact;
        protected AudioSource audioSource;

        public float GetMass()
        {
            return mass;
        }

        public float GetMaxScore()
        {
            return maxScore;
        }

        public float GetSpeed()
        {
            return speed;
        }

        public float GetTorque()
        {
            return torque;
        }
        public float GetEggsMinSec()
        {
            return eggsRandomMinSec;
        }

        public float GetEggsMaxSec()
        {
            return eggsRandomMaxSec;
        }

        public void StopSound()
        {
            if (audioSource.isPlaying)
            {
                audioSource.Stop();
            }
        }

        /// <summary>
        /// Sets this level's clip on the shared source before playing, and does nothing while the
        /// source is disabled.
        /// </summary>
        public void PlayDelayed(float delay)
        {
            if (audioSource.enabled)
            {
                audioSource.clip = impact;
                audioSource.PlayDelayed(delay);
            }
        }

        public void PlaySound()
        {
            if (audioSource.enabled)
            {
                audioSource.clip = impact;
                audioSource.Play();
            }
        }
    }

    /// <summary>
    /// From Level0 to Level4 the mass and score threshold rise and the spawn interval shortens,
    /// while speed and torque stay fixed. Example: Level2 spawns every 1 to 2.5 s until the score
    /// reaches 100.
    /// </summary>
    public class Level0: Level
    {
        public Level0(AudioClip _impact, AudioSource _audioSource)
        {
            mass = 0.0001f;
            impact = _impact;
            audioSource = _audioSource;
            // Threshold to leave this level: LevelUpdate moves on once score.Get() reaches 32.
            maxScore = 32; 
            speed = FIXED_SPEED;
            torque = FIXED_TORQUE;
            eggsRandomMinSec = 1f;
            eggsRandomMaxSec = 5f;
        }
    }

    public class Level1 : Level
    {
        public Level1(AudioClip _impact, AudioSource _audioSource)
        {
            mass = 0.0002f;
            impact = _impact;
            audioSource = _audioSource;
            maxScore = 65;
            speed = FIXED_SPEED;
            torque = FIXED_TORQUE;
            eggsRandomMinSec = 1f;
            eggsRandomMaxSec = 3.5f;
        }
    }
    public class Level2: Level
    {
        public Level2(AudioClip _impact, AudioSource _audioSource)
        {
            mass = 0.0004f;
            impact = _impact;
            audioSource = _audioSource;
            maxScore = 100;
            speed = FIXED_SPEED;
            torque = FIXED_TORQUE;
            eggsRandomMinSec = 1f;
            eggsRandomMaxSec = 2.5f;
        }
    }
    public class Level3 : Level
    {
        public Level3(AudioClip _impact, AudioSource _audioSource)
        {
            mass = 0.001f;
            impact = _impact;
            audioSource = _audioSource;
            maxScore = 165;
            speed = FIXED_SPEED;
            torque = FIXED_TORQUE;
            eggsRandomMinSec = 0.5f;
            eggsRandomMaxSec = 2f;
        }
    }

    public class Level4 : Level
    {
        public Level4(AudioClip _impact, AudioSource _audioSource)
        {
            mass = 0.004f;
            impact = _impact;
            audioSource = _audioSource;
            maxScore = 200;
            speed = FIXED_SPEED;
            torque = FIXED_TORQUE;
            eggsRandomMinSec = 0.5f;
            eggsRandomMaxSec = 1.5f;
        }
    }

    public Score score;
#pragma warning disable 414
    /// <summary>
    /// Index into level, from 0 to MAX_LEVEL-1; Start sets it to 0 and LevelUpdate only increments
    /// it.
    /// </summary>
    public int currentLevel;
#pragma warning restore 414

    public AudioClip impactLevelStart;
    public AudioClip impactLevel0;
    public AudioClip impactLevel1;
    public AudioClip impactLevel2;
    public AudioClip impactLevel3;
    public AudioClip impactLevel4;
    public AudioSource NewLevelAudio;

    /// <summary>
    /// One source for the start jingle and every level's music, taken from this object's
    /// AudioSource.
    /// </summary>
    private AudioSource audioSourceMain;

    private const int MAX_LEVEL = 5;
    private Level[] level;
    private bool isPlaying;
    private bool gameOver;
    /// <summary>
    /// Set by SetStart(true), so the next LevelUpdate pass plays the start jingle once before the
    /// level music.
    /// </summary>
    private bool firstLevelJustStart;
    private const float FIXED_SPEED = 8f;
    private const float FIXED_TORQUE = 16f;
    
    void Start()
    {
        level = new Level[MAX_LEVEL];

        audioSourceMain = GetComponent<AudioSource>();
        audioSourceMain.loop = true;

        level[0] = new Level0(impactLevel0, audioSourceMain);
        level[1] = new Level1(impactLevel1, audioSourceMain);
        level[2] = new Level2(impactLevel2, audioSourceMain);
        level[3] = new Level3(impactLevel3, audioSourceMain);
        level[4] = new Level4(impactLevel4, audioSourceMain);

        currentLevel = 0;
        Debug.Log("Start Level: " + currentLevel);

        // Both coroutines start here and run until they end on their own.
        StartCoroutine(LevelUpdate());
        StartCoroutine(GameOver());
    }

    /// <summary>
    /// Polls every 0.1 s and stops all level sound the first time gameOver is set, then ends, so it
    /// reacts to the first game over only.
    /// </summary>
    IEnumerator GameOver()
    {
        while (true)
        {
            if (gameOver)
            {
                StopAllLevelSounds();
                Debug.Log("LevelControl: yield break now.");
                yield break;
            }

            yield return new WaitForSeconds(0.1f);
        }
    }

    /// <summary>
    /// Every half second it checks for a level-up or a pending start jingle. Example: at Level1
    /// with a score of 65, it stops Level1's music, moves to index 2, plays the new-level sound if
    /// that source is free and starts Level2's clip after 0.4 s.
    /// </summary>
    IEnumerator LevelUpdate()
    {
        while (true)
        {
            if (!isPlaying)
            {
                yield return new WaitForSeconds(0.5f);
            }

            // The top level has no next one, so this empty branch keeps currentLevel from passing
            // index 4.
            if (currentLevel == MAX_LEVEL-1)
            {
            }
            else if (currentLevel < MAX_LEVEL && score.Get() >= level[currentLevel].GetMaxScore())
            {
                level[currentLevel].StopSound();
                currentLevel++;

                if (!NewLevelAudio.isPlaying)
                {
                    NewLevelAudio.Play();
                }
                audioSourceMain.loop = true;

                level[currentLevel].PlayDelayed(0.4f);

                Debug.Log("Score: " + score.Get());
                Debug.Log("Level Up: " + currentLevel);

            }
            else if ( firstLevelJustStart )
            {
                audioSourceMain.clip = impactLevelStart;
                // The jingle plays once without looping, and the wait below holds the level-up
                // checks until it finishes.
                audioSourceMain.loop = false;
                audioSourceMain.Play();

                while (audioSourceMain.isPlaying)
                {
                    yield return new WaitForSeconds(0.5f);
                }
                
                // Looping is restored so the level clip that follows repeats.
                audioSourceMain.loop = true;
                level[currentLevel].PlaySound();

                firstLevelJustStart = false;
                
            }

            yield return new WaitForSeconds(0.5f);
        }
    }

    public void StopAllLevelSounds()
    {
        if (audioSourceMain.isPlaying)
        {
            Debug.Log("LevelControl: stopping all sounds.");
            audioSourceMain.Stop();
        }

        // Disabling the source makes Level.PlayDelayed and PlaySound skip, so a level-up after
        // this stays silent; nothing in this class enables it again.
        if (audioSourceMain.enabled)
        {
            audioSourceMain.enabled = false;
        }
    }

    /// <summary>
    /// Used by GameController's spawn loop for the spawn interval and by MeerkatController for its
    /// speed.
    /// </summary>
    public Level GetCurrentLevel()
    {
        return level[currentLevel];
    }

    /// <summary>
    /// Sets both flags together; true also requests the start jingle on LevelUpdate's next pass.
    /// </summary>
    public void SetStart(bool playing)
    {
        Debug.Log("LevelControl::SetStart: " + playing);

        isPlaying = playing;
        firstLevelJustStart = playing;
    }

    public void SetGameOver(bool gameStatus)
    {
        Debug.Log("LevelControl::SetGameOver: " + gameStatus);
        gameOver = gameStatus;
    }

}
