/*
 * Spawns enemy waves while the game is in the Playing phase. Awake sorts the authored waves into
 * buckets indexed by their Level. Update raises an escalation level on a timer that grows with
 * each level. When the spawn timeout runs out, or as soon as in-game time passes with no tracked
 * enemies left, SpawnWave scales the escalation level by a random curve sample, picks a weighted
 * wave from that bucket and places its enemies around the screen border. Spawned enemies are
 * tracked in a list that shrinks through each entity's destroyed event. In time-balancing debug
 * mode, each next wave waits until every enemy is gone, and per-wave durations are written to txt
 * and csv files on destroy.
 */
using Assets.Scripts.Data;
using Assets.Scripts.General;
using Assets.Scripts.Gui;
using Assets.Scripts.Helper;
using Assets.Scripts.HelperBehaviours;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.Game.Spaceship
{
    public class SSpawnManager : SingletonMonoBehaviour<SSpawnManager>
    {
        /// <summary>
        /// Authored wave definitions; Awake needs this to be non-empty, since Max over an empty
        /// sequence throws.
        /// </summary>
        [SerializeField] private Wave[] waves = null;
        /// <summary>
        /// Maps a uniform random value in [0, 1] to a factor applied to the escalation level, e.g.
        /// escalation 4 and a curve value of 0.6 give RoundToInt(2.4) = level 2.
        /// </summary>
        [SerializeField] private AnimationCurve difficultyLevelCurve = null;
        /// <summary>
        /// Enables the start-level override, debug keys, spawn logging and the on-screen escalation
        /// text; when off, Awake also forces debugModeTimeBalancing off.
        /// </summary>
        [SerializeField] private bool debugMode = false;
        [SerializeField] private int debugStartEscalationLevel = 0;
        [SerializeField] private bool debugModeTimeBalancing = false;

        /// <summary>
        /// Serialized wave definition: Level selects its bucket in levels, Weight biases the random
        /// pick among waves of the same bucket, and DelayAfterSpawning becomes the timeout before
        /// the next wave.
        /// </summary>
        [Serializable]
        private class Wave
        {
            [SerializeField] private string label = null;
            /// <summary>
            /// Used directly as an index into levels, so it must be zero or positive.
            /// </summary>
            [SerializeField] private int level = 0;
            /// <summary>
            /// Relative chance against the other waves of the same level; a wave with weight 3 is
            /// picked three times as often as one with weight 1.
            /// </summary>
            [SerializeField] private int weight = 1;
            [SerializeField] private float delayAfterSpawning = 0.0f;
            [SerializeField] private SEnemy[] enemies = null;
            [SerializeField] private Group[] groups = null;

            public string Label
            {
                get { return label; }
            }

            public int Level
            {
                get { return level; }
            }

            public int Weight
            {
                get { return weight; }
            }

            public float DelayAfterSpawning
            {
                get { return delayAfterSpawning; }
            }

            public SEnemy[] Enemies
            {
                get { return enemies; }
            }

            public Group[] Groups
            {
                get { return groups; }
            }
        }

        /// <summary>
        /// Enemies spawned together, scattered within Radius of one shared random border point.
        /// </summary>
        [Serializable]
        private class Group
        {
            [SerializeField] private float radius = 0.0f;
            [SerializeField] private SEnemy[] enemies = null;

            public float Radius
            {
                get { return radius; }
            }

            public SEnemy[] Enemies
            {
                get { return enemies; }
            }
        }

        /// <summary>
        /// levels[i] holds every wave whose Level is i, with one bucket for each level from 0 up to
        /// the highest Level, so gaps remain as empty lists.
        /// </summary>
        private List<List<Wave>> levels;
        [SerializeField] private float escalationLevelDelayBase = 10.0f;
        [SerializeField] private float escalationLevelDelayMultiplierCurrent = 10.0f;
        private Countdown nextEscalationLevelCountdown;
        /// <summary>
        /// Raised by one whenever the escalation countdown expires; only the debug digit keys set
        /// it back.
        /// </summary>
        private int escalationLevel;
        private SGameManager gameManager;
        private ScreenManager screenManager;
        /// <summary>
        /// Seconds until the next wave; set from the spawned wave's delay and reduced by in-game
        /// delta each frame.
        /// </summary>
        private float timeoutUntilNextEnemies;
        /// <summary>
        /// Live enemies spawned here; entries are added in SpawnEnemy and removed in
        /// OnEnemyEntityDestroyed.
        /// </summary>
        private List<SEnemy> enemies;
        [SerializeField] private float debugTextFontSize = 0.2f;
        [SerializeField] private string debugFilePath = "logs";
        /// <summary>
        /// Empty means the current culture formats CSV numbers; otherwise the named culture decides
        /// the decimal mark.
        /// </summary>
        [SerializeField] private string debugCSVConversionCultureName = string.Empty;
        /// <summary>
        /// Durations in seconds of each spawned wave, keyed by wave; created only in time-balancing
        /// mode, with an empty list for every wave so the file writers never miss a key.
        /// </summary>
        private Dictionary<Wave, List<float>> debugWaveTimeStatisticsList;
        private Wave debugCurrentWave;
        private float debugCurrentWaveTime;
        private float debugTotalTimeInSeconds;
        private string debugCompleteFilePath;
        private CultureInfo debugCSVConversionCultureInfo;

        private void Awake()
        {
            gameManager = SGameManager.Instance;
            screenManager = ScreenManager.Instance;

            // logs will be displayed under <path of project folder>/<debugFilePath>
            debugCompleteFilePath = Path.Combine(Directory.GetCurrentDirectory(), debugFilePath);

            levels = new List<List<Wave>>();
            // Allocates highest Level + 1 buckets, e.g. waves with levels 0, 2 and 2 give three
            // lists, the middle one empty.
            for (int i = 0; i <= waves.Max(wave => wave.Level); i++)
            {
                levels.Add(new List<Wave>());
            }
            foreach (Wave wave in waves)
            {
                levels[wave.Level].Add(wave);
            }
            // The start-level override only applies in debug mode, and time balancing is only kept
            // when debug mode is on.
            if (debugMode)
            {
                escalationLevel = debugStartEscalationLevel;
            }
            else
            {
                debugModeTimeBalancing = false;
            }
            if (debugModeTimeBalancing)
            {
                debugWaveTimeStatisticsList = new Dictionary<Wave, List<float>>();
                foreach (List<Wave> level in levels)
                {
                    foreach (Wave wave in level)
                    {
                        debugWaveTimeStatisticsList[wave] = new List<float>();
                    }
                }
                // Used only for the CSV numbers; the txt file formats with the current culture.
                debugCSVConversionCultureInfo = CultureInfo.CurrentCulture;
                if (debugCSVConversionCultureName.Length > 0)
                {
                    debugCSVConversionCultureInfo = CultureInfo.CreateSpecificCulture(debugCSVConversionCultureName);
                }
            }
            // Must run after escalationLevel is set, because the first interval depends on it.
            nextEscalationLevelCountdown = new Countdown(GetTimeToNextEscalationLevel());
            enemies = new List<SEnemy>();
        }

        private void OnDestroy()
        {
            if (debugModeTimeBalancing)
            {
                WriteTimeBalancingStatistics();
            }
        }

        /// <summary>
        /// Every timer runs on the game manager's in-game delta and only in the Playing phase, so
        /// nothing advances in other phases.
        /// </summary>
        private void Update()
        {
            if (gameManager.CurrentPhase != SGameManager.Phase.Playing)
            {
                return;
            }
            debugTotalTimeInSeconds += gameManager.IngameDeltaTime;
            debugCurrentWaveTime += gameManager.IngameDeltaTime;
            // When the countdown reports expiry, escalation rises and the next, longer interval
            // starts from the new level.
            if (nextEscalationLevelCountdown.Update(gameManager.IngameDeltaTime))
            {
                escalationLevel++;
                nextEscalationLevelCountdown.Reset(GetTimeToNextEscalationLevel());
            }
            // With no tracked enemies, the remaining delay is dropped, so a wave spawns as soon as
            // any in-game time passes.
            if (enemies.Count == 0)
            {
                timeoutUntilNextEnemies = 0.0f;
            }
            else if (debugModeTimeBalancing)
            {
                // waiting for all enemies to be destroyed
                timeoutUntilNextEnemies = float.PositiveInfinity;
            }
            timeoutUntilNextEnemies -= gameManager.IngameDeltaTime;
            // A wave spawns on the first frame the timeout drops below zero.
            if (timeoutUntilNextEnemies < 0.0f)
            {
                SpawnWave();
            }
            if (debugMode)
            {
                EvaluateDebugKeys();
            }
        }

        /// <summary>
        /// Picks one wave, spawns its single enemies and its groups, then sets the timeout to the
        /// wave's delay.
        /// </summary>
        private void SpawnWave()
        {
            // debug
            if (debugModeTimeBalancing && debugCurrentWave != null)
            {
                // Stores how long the previous wave lasted, measured from its spawn until this
                // one.
                debugWaveTimeStatisticsList[debugCurrentWave].Add(debugCurrentWaveTime);
                debugCurrentWaveTime = 0.0f;
            }

            // Clamping to the highest bucket keeps the index valid even when the escalation level
            // exceeds every authored Level.
            float difficultyLevel = difficultyLevelCurve.Evaluate(UnityEngine.Random.value);
            int currentLevel = Mathf.Min(Mathf.RoundToInt(escalationLevel * difficultyLevel), levels.Count - 1);
            // search level downwards until a level with enemies is found
            for (; currentLevel >= 0 && levels[currentLevel].Count == 0; currentLevel--);
            // Reached only when every bucket from 0 up to the chosen level is empty; nothing
            // spawns and the timeout stays negative, so the attempt repeats on a later frame.
            if (currentLevel < 0)
            {
                Debug.LogError("No enemies for level 0");
                return;
            }
            List<Wave> weightedEnemies = levels[currentLevel];

            // choose a weighted random wave
            Wave nextWave = weightedEnemies.RandomElementWeighted(wave => wave.Weight);

            if (debugMode)
            {
                Debug.Log(string.Format("[{0}] Spawning {1}, waiting {2} seconds", currentLevel, nextWave.Label, nextWave.DelayAfterSpawning));
            }

            // spawn single enemies
            SpawnEnemies(nextWave.Enemies);
            // spawn enemy groups
            foreach (Group group in nextWave.Groups)
            {
                SpawnGroup(group);
            }
            // wait for next wave
            timeoutUntilNextEnemies = nextWave.DelayAfterSpawning;

            // debug
            if (debugModeTimeBalancing)
            {
                // Starts timing the new wave; its duration is only stored when the following wave
                // spawns, so the last wave of a session is not recorded.
                debugCurrentWave = nextWave;
                debugCurrentWaveTime = 0.0f;
            }
        }



        /// <summary>
        /// Each single enemy gets its own border position, pushed outward by that enemy's radius.
        /// </summary>
        private void SpawnEnemies(SEnemy[] enemyPrefabs)
        {
            foreach (SEnemy enemyPrefab in enemyPrefabs)
            {
                Vector2 position = GetRandomPosition(enemyPrefab.Radius);
                SpawnEnemy(enemyPrefab, position);
            }
        }

        private void SpawnGroup(Group group)
        {
            // Padding the center by the group radius plus the largest member radius keeps every
            // member, scattered up to Radius away, at least that member radius beyond the
            // half-extent on the fixed axis; Max throws if the group has no enemies.
            Vector2 centerPosition = GetRandomPosition(group.Radius + group.Enemies.Max(enemy => enemy.Radius));
            // spawn enemy group
            foreach (SEnemy enemyPrefab in group.Enemies)
            {
                Vector2 position = centerPosition + UnityEngine.Random.insideUnitCircle * group.Radius;
                SpawnEnemy(enemyPrefab, position);
            }
        }

        /// <summary>
        /// Instantiates the enemy, tracks it, and subscribes to its entity's destroyed event; the
        /// SEntity must sit on the same GameObject as the SEnemy.
        /// </summary>
        private void SpawnEnemy(SEnemy enemyPrefab, Vector2 position)
        {
            SEnemy enemy = InstantiatePrefab<SEnemy>(enemyPrefab, position);
            enemies.Add(enemy);
            enemy.GetComponent<SEntity>().EventDestroyed += OnEnemyEntityDestroyed;
        }

        /// <summary>
        /// Removing an enemy that is not in the list leaves the list unchanged.
        /// </summary>
        private void OnEnemyEntityDestroyed(SEntity entity)
        {
            SEnemy enemy = entity.GetComponent<SEnemy>();
            enemies.Remove(enemy);
        }

        /// <summary>
        /// Picks a point on the rectangle of HalfWidth + radius by HalfHeight + radius around the
        /// origin. Half the time it lands on a top or bottom edge with a random x, otherwise on a
        /// left or right edge with a random y. Random signs then choose the side, e.g. HalfWidth 8,
        /// HalfHeight 4.5, radius 1 and the second branch give x = ±9 and y anywhere in ±[0, 5.5].
        /// </summary>
        private Vector2 GetRandomPosition(float radius)
        {
            float x, y;
            if (UnityEngine.Random.value <= 0.5f)
            {
                x = UnityEngine.Random.Range(0.0f, screenManager.HalfWidth + radius);
                y = screenManager.HalfHeight + radius;
            }
            else
            {
                x = screenManager.HalfWidth + radius;
                y = UnityEngine.Random.Range(0.0f, screenManager.HalfHeight + radius);
            }
            x *= UnityHelper.RandomSign;
            y *= UnityHelper.RandomSign;
            return new Vector2(x, y);
        }


		/// <summary>
		/// Shows the escalation level and the remaining time in the lower right corner, only in
		/// debug mode.
		/// </summary>
		private void OnGUI()
        {
            if (!debugMode)
            {
                return;
            }
            UnityHelper.SetFont(VisualSettings.Instance.FontDefault, debugTextFontSize);
            // Seconds are rounded up, so 0.2 seconds left shows as 1.
            string text = string.Format("Escalation Level: {0}, next in {1} seconds...", escalationLevel, Mathf.CeilToInt(nextEscalationLevelCountdown.TimeLeft));
            UnityHelper.ShowText(text, new Vector2(Screen.width, Screen.height), UnityHelper.AnchorLowerRight);
        }

        /// <summary>
        /// The interval grows linearly with the level; with base 10 and multiplier 10, level 0
        /// lasts 10 seconds, level 1 lasts 20 and level 3 lasts 40.
        /// </summary>
        private float GetTimeToNextEscalationLevel()
        {
            return escalationLevelDelayBase + escalationLevelDelayMultiplierCurrent * escalationLevel;
        }

        /// <summary>
        /// Q, A, W and S only log balancing remarks to the console; digit keys 0 to 9 jump straight
        /// to that escalation level and restart the countdown with that level's interval.
        /// </summary>
        private void EvaluateDebugKeys()
        {
            // evaluate time to change levels
            if (UnityEngine.Input.GetKeyDown(KeyCode.Q))
            {
                UnityEngine.Debug.LogWarning("Waiting too long...");
            }
            if (UnityEngine.Input.GetKeyDown(KeyCode.A))
            {
                UnityEngine.Debug.LogWarning("Not enough time!");
            }
            if (UnityEngine.Input.GetKeyDown(KeyCode.W))
            {
                UnityEngine.Debug.LogWarning("Too easy...");
            }
            if (UnityEngine.Input.GetKeyDown(KeyCode.S))
            {
                UnityEngine.Debug.LogWarning("Too hard!");
            }
            if (UnityEngine.Input.GetKeyDown(KeyCode.Alpha0))
            {
                escalationLevel = 0;
                nextEscalationLevelCountdown.Reset(GetTimeToNextEscalationLevel());
            }
            if (UnityEngine.Input.GetKeyDown(KeyCode.Alpha1))
            {
                escalationLevel = 1;
                nextEscalationLevelCountdown.Reset(GetTimeToNextEscalationLevel());
            }
            if (UnityEngine.Input.GetKeyDown(KeyCode.Alpha2))
            {
                escalationLevel = 2;
                nextEscalationLevelCountdown.Reset(GetTimeToNextEscalationLevel());
            }
            if (UnityEngine.Input.GetKeyDown(KeyCode.Alpha3))
            {
                escalationLevel = 3;
                nextEscalationLevelCountdown.Reset(GetTimeToNextEscalationLevel());
            }
            if (UnityEngine.Input.GetKeyDown(KeyCode.Alpha4))
            {
                escalationLevel = 4;
                nextEscalationLevelCountdown.Reset(GetTimeToNextEscalationLevel());
            }
            if (UnityEngine.Input.GetKeyDown(KeyCode.Alpha5))
            {
                escalationLevel = 5;
                nextEscalationLevelCountdown.Reset(GetTimeToNextEscalationLevel());
            }
            if (UnityEngine.Input.GetKeyDown(KeyCode.Alpha6))
            {
                escalationLevel = 6;
                nextEscalationLevelCountdown.Reset(GetTimeToNextEscalationLevel());
            }
            if (UnityEngine.Input.GetKeyDown(KeyCode.Alpha7))
            {
                escalationLevel = 7;
                nextEscalationLevelCountdown.Reset(GetTimeToNextEscalationLevel());
            }
            if (UnityEngine.Input.GetKeyDown(KeyCode.Alpha8))
            {
                escalationLevel = 8;
                nextEscalationLevelCountdown.Reset(GetTimeToNextEscalationLevel());
            }
            if (UnityEngine.Input.GetKeyDown(KeyCode.Alpha9))
            {
                escalationLevel = 9;
                nextEscalationLevelCountdown.Reset(GetTimeToNextEscalationLevel());
            }
        }

        public void SortWavesList()
        {
            // Sorted into a new array, so the comparer reads positions from the unchanged one.
            waves = waves.OrderBy(wave => wave, Comparer<Wave>.Create(SortWavesComparer)).ToArray();
        }

        /// <summary>
        /// Orders by Level; waves with equal levels keep their position in waves, so authored order
        /// within a level is preserved.
        /// </summary>
        private int SortWavesComparer(Wave a, Wave b)
        {
            if (a.Level == b.Level)
            {
                return Array.IndexOf(waves, a).CompareTo(Array.IndexOf(waves, b));
            }
            return a.Level.CompareTo(b.Level);
        }

        /// <summary>
        /// Skipped when no in-game time passed or when running in the editor; otherwise ensures the
        /// log folder exists, writes the same per-level listing once as readable text and once as
        /// CSV, and logs the readable text.
        /// </summary>
        private void WriteTimeBalancingStatistics()
        {
            if (debugTotalTimeInSeconds == 0.0f || Application.isEditor)
            {
                // no time passed or running in the editor => no statistics
                return;
            }
            if (!Directory.Exists(debugCompleteFilePath))
            {
                Directory.CreateDirectory(debugCompleteFilePath);
            }

            // write human readable txt file
            string statisticsText = WriteTimeBalancingStaticsToFile("txt", WaveTimeListToHumanReadableString);
            Debug.Log(statisticsText);

            // write comma-separated csv file
            WriteTimeBalancingStaticsToFile("csv", WaveTimeListToCSVString);
        }


        /// <summary>
        /// Both files share a name built from year, month, day, hour, minute and rounded total
        /// seconds. Colons become dashes only in the file name, while the header line keeps them.
        /// Because the text is appended, a second session with the same minute and rounded time
        /// adds to the same file.
        /// </summary>
        private string WriteTimeBalancingStaticsToFile(string extension, Func<Wave, List<float>, string> conversionFunction)
        {
            // filename, add timestamp
            DateTime now = DateTime.Now;
            string timestampName = string.Format("{0}-{1}-{2} {3}:{4} ({5} seconds)", now.Year.ToString("0000"), now.Month.ToString("00"), now.Day.ToString("00"), now.Hour.ToString("00"), now.Minute.ToString("00"), Mathf.RoundToInt(debugTotalTimeInSeconds));
            string completeFilePath = Path.Combine(debugCompleteFilePath, timestampName.Replace(':', '-') + "." + extension);

            string fileText = timestampName + "\n\n";
            // One block per level: a header, one converted line per wave, then a blank line; empty
            // levels still get their header.
            for (int l = 0; l < levels.Count; l++)
            {
                List<Wave> level = levels[l];
                fileText += "Level " + l;
                foreach (Wave wave in level)
                {
                    List<float> times = debugWaveTimeStatisticsList[wave];
                    fileText += "\n" + conversionFunction(wave, times);
                }
                fileText += "\n\n";
            }
            // A failed write is only logged, and the text is still returned to the caller.
            try
            {
                File.AppendAllText(completeFilePath, fileText);
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
            }
            // return text if needed...
            return fileText;
        }

        /// <summary>
        /// The label is quoted and followed by the separator; for a wave with recorded times, the
        /// average and then the list of times follow, each with one decimal in the configured
        /// culture, e.g. 12.5 may become 12,5. A wave never timed yields only its quoted label.
        /// </summary>
        private string WaveTimeListToCSVString(Wave wave, List<float> times)
        {
            const char comma = ';';
            string result = "\"" + wave.Label + "\"" + comma;
            if (times.Count > 0)
            {
                result += times.Average().ToString("0.0", debugCSVConversionCultureInfo) + comma + times.Select(time => time.ToString("0.0", debugCSVConversionCultureInfo)).ToOneLineString(comma.ToString(), "\"");
            }
            return result;
        }

        /// <summary>
        /// Example: times 10.0 and 14.0 give "label: 12.0 sec avg out of 2 times (...)"; a wave
        /// never timed shows a dash instead.
        /// </summary>
        private string WaveTimeListToHumanReadableString(Wave wave, List<float> times)
        {
            string result = wave.Label + ": ";
            if (times.Count == 0)
            {
                result += "-";
            }
            else
            {
                result += string.Format("{0} sec avg out of {1} times ({2})", times.Average().ToString("0.0"), times.Count, times.Select(time => time.ToString("0.0")).ToOneLineString());
            }
            return result;
        }

    }
}
