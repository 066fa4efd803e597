/*
 * Runs a timed endless pool mode as a singleton that survives scene loads and carries one run from
 * the first table to game over. Start resets the run and seeds a System.Random; LoadNextLevel then
 * picks the next scene, clears or keeps the table, and spends a point budget on fixed ball spots,
 * props and random balls before a countdown starts the clock. Update runs the clock, the combo
 * timer and the bonus ball. The pot and exit callbacks add time, combos and penalties, and
 * EndLevel hands control to DoLevelEnd. DoLevelEnd either calls LoadNextLevel again or records the
 * run and shows the game over scene.
 */
namespace EndlessMode
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.SceneManagement;

    public class EndlessMode : LevelMode
    {
        /// <summary>
        /// Index of the act whose areas are offered when a new act begins; it is derived from
        /// actsPlayed in LoadNextLevel.
        /// </summary>
        private int currentAct;

        /// <summary>
        /// Counts acts started after the first one; it scales the per-ball time loss and late-game
        /// speed-ups.
        /// </summary>
        private int actsPlayed;

        public Scene nextScene;

        public EndlessMode()
        {
        }

        public int ActsPlayed
        {
            get
            {
                return this.actsPlayed;
            }
        }

        public LevelType LevelType
        {
            get
            {
                return this.currentLevelType;
            }
        }

        public int BallsRemaining
        {
            get
            {
                return this.ballsRemaining;
            }
        }

        public int TotalBallsPotted
        {
            get
            {
                return this.totalBallsPotted;
            }
        }

        public int TotalSelfPots
        {
            get
            {
                return this.totalSelfPots;
            }
        }

        public float TimeRemaining
        {
            get
            {
                return this.timeRemaining;
            }
        }

        /// <summary>
        /// Bonus ball lifecycle within one act: LoadNextLevel sets ReadyToSpawn, OnBallPotted sets
        /// Spawned, then the ball ends Potted or Flown (timer ran out). A new act resets it to
        /// NotSpawned, and Potted at the end of an act leads to the bonus level.
        /// </summary>
        public enum BonusBallStates
        {
            NotSpawned,
            ReadyToSpawn,
            Spawned,
            Potted,
            Flown
        }

        /// <summary>
        /// Casts the shared LevelMode singleton, so reading this while a different LevelMode
        /// subclass is the instance throws InvalidCastException.
        /// </summary>
        public static EndlessMode EndlessInstance
        {
            get
            {
                if (LevelMode.instance != null)
                {
                    return (EndlessMode)LevelMode.instance;
                }

                return null;
            }
        }

        public int Lives
        {
            get
            {
                return this.lives;
            }
        }

        public int LevelNumber
        {
            get
            {
                return this.levelNumber;
            }
        }

        public int LevelsPlayed
        {
            get
            {
                return this.levelsPlayed;
            }
        }

        /// <summary>
        /// Static so the last run's result stays readable after this object is destroyed, for
        /// example by the game over scene.
        /// </summary>
        public static int LastLevelsPlayed = 0;

        private AreaData currentArea;

        private LevelType currentLevelType;

        private BonusLevel currentBonusLevelController = null;

        /// <summary>
        /// Starts at -1 so the first increment in LoadNextLevel makes the first level index 0.
        /// </summary>
        private int currentLevelInAct = -1;

        /// <summary>
        /// Non-black balls still to pot on the current table; reaching zero arms the black ball.
        /// </summary>
        private int ballsRemaining;

        private int totalBallsPotted;

        private int totalSelfPots;

        private float timeRemaining;

        private int lives;

        /// <summary>
        /// Counts every level loaded this run, intermissions and bonus levels included;
        /// levelsPlayed counts only normal levels.
        /// </summary>
        private int levelNumber = 0;

        private int levelsPlayed;

        private bool levelEnded;

        /// <summary>
        /// Static like LastLevelsPlayed, filled from ChalkCube.pottedCount when a level ends.
        /// </summary>
        public static int LastLevelsPlayedChalk;

        /// <summary>
        /// Clock speed factors copied from Properties in Start and eased in LoadNextLevel after act
        /// 10; timeMultiplierLowTime applies once time is low.
        /// </summary>
        private float timeMultiplier = 0;

        private float timeMultiplierLowTime = 0;

        /// <summary>
        /// True once no countable balls remain, which is when potting the black ball counts as a
        /// win instead of a penalty.
        /// </summary>
        private bool BlackBallReadyToPot
        {
            get
            {
                return this.ballsRemaining <= 0;
            }
        }

        public EndlessModeProperties Properties;

        private System.Random rng;

        /// <summary>
        /// Zero means pick a seed from the clock in Start; Seed must be called before Start for a
        /// chosen value to be used.
        /// </summary>
        public int seed;

        private int countDown = 3;

        internal BallPerson blackBall;

        public System.Random RNG
        {
            get
            {
                return this.rng;
            }
        }

        public event Action OnLevelEnd;

        /// <summary>
        /// While true the timer, combo timer and bonus ball timer are paused; it starts true and
        /// LoadNextLevel releases it only after the countdown.
        /// </summary>
        private bool stopClock = true;

        private int comboCount;

        private int maxComboForAct;

        private int maxComboForGame;

        /// <summary>
        /// Seconds left before the combo resets; refilled to ComboTimerMax on each pot.
        /// </summary>
        private float comboTimer;

        private BonusBallStates bonusBallState;

        private BallPerson bonusBall;

        private float bonusBallTimer = 0;

        public event Action<string, LevelType> OnLevelLoad;

        private int tableNumber;

        private string returnToScene;

        public event Action OnClose;

        private bool wasFlashingVignette;

        /// <summary>
        /// Clock prefabs indexed by time value minus one, so only slots 0, 1, 4 and 9 are used by
        /// the 1, 2, 5 and 10 second clocks.
        /// </summary>
        private TimeBonus[] timeBonusResources;

        /// <summary>
        /// Reused buffer filled by MakeChange; currentChangeStore points at this same list after
        /// SpawnClock.
        /// </summary>
        private List<int> changeStoreOrig;

        private List<int> currentChangeStore;

        public int ComboCount
        {
            get
            {
                return this.comboCount;
            }
        }

        public int MaxComboForAct
        {
            get
            {
                return this.maxComboForAct;
            }
        }

        public int MaxComboForGame
        {
            get
            {
                return this.maxComboForGame;
            }
        }

        public float ComboTimer
        {
            get
            {
                return this.comboTimer;
            }
        }

        public BonusBallStates BonusBallState
        {
            get
            {
                return this.bonusBallState;
            }
        }

        public string ReturnToScene
        {
            get
            {
                return this.returnToScene;
            }
        }

        /// <summary>
        /// Keeps only the first instance: a later copy destroys itself before base setup. The
        /// survivor is kept across scene loads because each level is a separate scene.
        /// </summary>
        protected override void Awake()
        {
            if (LevelMode.instance != null)
            {
                Destroy(this.gameObject);
                return;
            }

            base.Awake();
            DontDestroyOnLoad(this.gameObject);

            Properties.LoadSpawnTables();
        }

        /// <summary>
        /// Starts the first table's scene and then the run; because levelNumber is 1 on that pass,
        /// LoadNextLevel does not load a second scene over it.
        /// </summary>
        public void Load(string returnToScene)
        {
            SceneManager.LoadScene("_scenes/Endless/level_endless_default1");

            this.returnToScene = returnToScene;

            this.Start();
        }

        /// <summary>
        /// Resets all per-run counters from Properties and seeds the generator. The seed fallback
        /// uses whole seconds of the current time modulo 10000, so it lies in 0 to 9999. Clock
        /// prefabs for each denomination are loaded up front before the first level coroutine
        /// starts.
        /// </summary>
        public void Start()
        {
            this.lives = this.Properties.StartingLives;
            this.timeMultiplier = this.Properties.timeMultiplier;
            this.timeMultiplierLowTime = this.Properties.timeMultiplierLowTime;
            this.timeRemaining = this.Properties.StartingTime;
            this.levelNumber = 0;
            this.totalBallsPotted = 0;
            this.totalSelfPots = 0;
            this.levelEnded = false;
            this.stopClock = false;

            if (seed == 0)
            {
                seed = (int)((DateTime.Now.Ticks / 10000000) % 10000);
            }

            this.rng = new System.Random(seed);

            this.comboTimer = 0f;
            this.comboCount = 0;
            this.maxComboForGame = 0;

            timeBonusResources = new TimeBonus[10];
            timeBonusResources[0] = Resources.Load<TimeBonus>("_Prefabs/Endless/TimeBonus1");
            timeBonusResources[1] = Resources.Load<TimeBonus>("_Prefabs/Endless/TimeBonus2");
            timeBonusResources[4] = Resources.Load<TimeBonus>("_Prefabs/Endless/TimeBonus5");
            timeBonusResources[9] = Resources.Load<TimeBonus>("_Prefabs/Endless/TimeBonus10");

            changeStoreOrig = new List<int>();
            currentChangeStore = new List<int>();

            LevelController.instance.GetBallResource(BallPerson.BallPersonType.Bonus); // Pre-load.

            this.StartCoroutine(this.LoadNextLevel());
        }

        /// <summary>
        /// Listeners on OnClose run before the canvas is hidden and the object destroyed.
        /// </summary>
        public void Close()
        {
            if (this.OnClose != null)
            {
                this.OnClose();
            }

            if (EndlessModeCanvasController.instance != null)
            {
                EndlessModeCanvasController.instance.gameObject.SetActive(false);
            }

            Destroy(this.gameObject);
        }

        public void Seed(int seed)
        {
            this.seed = seed;
        }

        /// <summary>
        /// Per-frame loop: bonus level checks, the ball count on normal tables, the clock and combo
        /// timers, then the end check and the low-time vignette.
        /// </summary>
        private void Update()
        {

            // Work out if time is frozen.
            if (currentBonusLevelController != null)
            {
                // The OR makes a bonus level's timer pause stick until something else clears
                // stopClock.
                stopClock = stopClock || currentBonusLevelController.RunTimer() == false;
                // A won bonus level opens its exit hole at the player's position, but only when no
                // pocket is active yet so it is not reopened every frame.
                if (currentBonusLevelController.HasWon() && LevelController.instance.ActivePocket == null)
                {
                    LevelController.instance.ActivatePocket(currentBonusLevelController.ExitHole(), WhiteBallController.P1.ballPerson.GetPosition(),
                        WhiteBallController.P1, false, true);
                }
            }

            // Update ball count.
            if (this.currentLevelType == LevelType.Normal)
            {
                // Counts active balls other than black and white. ballsRemaining is only ever
                // lowered here, so balls that come back are added through OnBallResurrected
                // instead.
                int count = 0;
                for (int i = 0; i < BallManager.Instance.ballPersonList.Count; i++)
                {
                    BallPerson b = BallManager.Instance.ballPersonList[i];
                    if (b.gameObject.activeSelf && (b.ballPersonType != BallPerson.BallPersonType.Black && b.ballPersonType != BallPerson.BallPersonType.White))
                    {
                        count++;
                    }
                }

                if (count < this.ballsRemaining && count >= 0)
                {
                    this.ballsRemaining = count;
                }
            }

            if (!stopClock)
            {
                // Decrement the timer.
                if (timeRemaining < 2f)
                {
                    timeRemaining -= Time.deltaTime * timeMultiplierLowTime * 0.75f; // leave some gap at the end
                }
                else if (timeRemaining <= Properties.TimeLowLimit)
                {
                    timeRemaining -= Time.deltaTime * timeMultiplierLowTime;
                }
                else
                {
                    timeRemaining -= Time.deltaTime * timeMultiplier;
                }

                // Clear combo.
                comboTimer -= Time.deltaTime;
                if (comboTimer <= 0f)
                {
                    comboCount = 0;
                    comboTimer = 0f;
                }

                // Deal with bonus ball.
                if (bonusBallState == BonusBallStates.Spawned)
                {
                    bonusBallTimer -= Time.deltaTime;
                    if (bonusBallTimer < 0)
                    {
                        StartCoroutine(FlyBonusBallAway());
                        bonusBallState = BonusBallStates.Flown;
                    }

                    CameraManager.instance.RemoveFocusItem(bonusBall.rb.gameObject);
                }
            }

            // Check if we're done.
            if (timeRemaining < -1.0f || lives < 0)
            {
                EndLevel(false);
            }
            else if (VignetteController.instance != null)
            {
                // Flashes the vignette with a triangle wave of period 1.2 seconds. For example 4.5
                // s left gives 4.5 mod 1.2 = 0.9, which folds to 0.3 and divides to alpha 0.5.
                if (timeRemaining < this.Properties.TimeLowLimit)
                {
                    float frequency = 0.6f; // Seconds
                    float timeMod = timeRemaining % (frequency * 2f);
                    if (timeMod > frequency)
                    {
                        timeMod = (frequency * 2f) - timeMod;
                    }
                    timeMod /= frequency;

                    Color col = VignetteController.instance.BadColor;
                    col.a = timeMod;
                    VignetteController.instance.VignetteColor = col;

                    wasFlashingVignette = true;
                }
                else if (wasFlashingVignette)
                {
                    VignetteController.instance.TweenToVignetteColor(Color.clear, 2f);
                    wasFlashingVignette = false;
                }
            }

        }

        /// <summary>
        /// Debug cheat that pushes the black ball when it is active, otherwise the first non-black,
        /// non-white ball in the BallManager order, 20 units straight down through its rigidbody.
        /// </summary>
        private void CheatPotRandomBall()
        {
            BallPerson bp;

            if (LevelController.instance.BlackBallActive)
            {
                bp = blackBall;
            }
            else
            {
                int i = 0;
                do
                {
                    bp = BallManager.GetBall(i++);
                }

                while (bp.ballPersonType == BallPerson.BallPersonType.Black || bp.ballPersonType == BallPerson.BallPersonType.White);
            }

            bp.rb.MovePosition(bp.rb.position + Vector3.down * 20f);
        }

        private void CheatAdd10Time()
        {
            ExtendTime(10);
        }

        /// <summary>
        /// Debug cheat; the 0.01 floor keeps time positive so the cheat alone does not trip the
        /// below -1 end check.
        /// </summary>
        private void CheatRemove10Time()
        {
            this.timeRemaining -= 10f;

            if (this.timeRemaining < 0.01f)
            {
                this.timeRemaining = 0.01f;
            }
        }

        /// <summary>
        /// Registered on every table load in LoadNextLevel, after LevelController.Reset.
        /// </summary>
        private void LoadCheats()
        {
            LevelController.instance.AddCheat("Pot Ball", () => this.CheatPotRandomBall());
            LevelController.instance.AddCheat("Add 10 Secs", () => this.CheatAdd10Time());
            LevelController.instance.AddCheat("Remove 10 Secs", () => this.CheatRemove10Time());
        }

        /// <summary>
        /// Hands the bonus ball over from its own behaviour and physics control, plays its outro
        /// for half a second, then sets an upward velocity on each physics step for a second. It
        /// then waits up to three more seconds or until the ball is falling faster than 1 unit per
        /// second, and destroys it and clears bonusBall.
        /// </summary>
        private IEnumerator FlyBonusBallAway()
        {
            bonusBall.disableBehaviours = true;
            bonusBall.ControlPhysics = false;
            bonusBall.MoveToLayer(KEY.LAYER_FLOOR_ONLY);
            bonusBall.ballActions.Clear();
            bonusBall.ClearWalkTarget();
            bonusBall.freeze = false;
            bonusBall.rb.velocity = Vector3.zero;
            bonusBall.playAnimation("Outro", 0);
            float delay = 0.5f;
            Rugs.SFXController.Play("ENDLESS_CLOCKS_SHORT", LevelController.instance.audioSourceNoneLooping);
            while (delay >= 0)
            {
                yield return null;
                delay -= Time.deltaTime;
            }

            WaitForFixedUpdate waitForIt = new WaitForFixedUpdate();

            delay = 1f;
            while (delay >= 0)
            {
                // Set again on every fixed step so gravity and collisions cannot slow the climb
                // during this phase.
                bonusBall.rb.velocity = Vector3.up * Properties.bonusBallExitSpeed;
                yield return waitForIt;
                delay -= Time.deltaTime;
            }

            delay = 3f;
            while (delay >= 0 && bonusBall.rb.velocity.y > -1f)
            {
                yield return null;
                delay -= Time.deltaTime;
            }

            Destroy(bonusBall.gameObject);
            bonusBall = null;
        }

        /// <summary>
        /// Each pot refills the combo timer and raises the act and game maxima when the new count
        /// exceeds them.
        /// </summary>
        private void IncreaseCombo(int increase = 1)
        {
            this.comboCount += increase;
            this.comboTimer = this.Properties.ComboTimerMax;
            this.maxComboForAct = Mathf.Max(this.comboCount, this.maxComboForAct);
            this.maxComboForGame = Mathf.Max(this.comboCount, this.maxComboForGame);
        }

        /// <summary>
        /// Splits a whole number of seconds greedily into 10, 5, 2 and 1 second pieces; 18 gives
        /// 10, 5, 2, 1. Zero or negative gives an empty list. The same list object is returned on
        /// every call, so a caller must finish with it before calling again.
        /// </summary>
        private List<int> MakeChange(int amount)
        {
            changeStoreOrig.Clear();

            while (amount > 0)
            {
                if (amount >= 10)
                {
                    changeStoreOrig.Add(10);
                    amount -= 10;
                }
                else if (amount >= 5)
                {
                    changeStoreOrig.Add(5);
                    amount -= 5;
                }
                else if (amount >= 2)
                {
                    changeStoreOrig.Add(2);
                    amount -= 2;
                }
                else
                {
                    changeStoreOrig.Add(1);
                    amount -= 1;
                }
            }

            return changeStoreOrig;
        }

        /// <summary>
        /// Spawns one clock pickup per piece of change for timeValue plus a bonus, 1 unit above the
        /// pocket, launched along a random eject direction with an equal upward part. A negative
        /// bonus is treated as zero.
        /// </summary>
        public void SpawnClock(TablePoly.TableHole pocket, int timeValue, int bonusTime = 0)
        {
            Vector3 spawnPos = pocket.position;
            spawnPos.y += 1.0f;

            if (bonusTime < 0)
            {
                bonusTime = 0;
            }

            int totalTimeValue = timeValue + bonusTime;
            currentChangeStore = MakeChange(totalTimeValue);

            for (int i = 0; i < currentChangeStore.Count; i++)
            {
                int timeValueHere = currentChangeStore[i];

                // Denominations from MakeChange map to indexes 0, 1, 4 and 9; a missing prefab is
                // loaded by value and cached in its slot.
                TimeBonus res = timeBonusResources[timeValueHere - 1];
                if (res == null)
                {
                    res = Resources.Load<TimeBonus>("_Prefabs/Endless/TimeBonus" + timeValueHere);
                    timeBonusResources[timeValueHere - 1] = res;
                }

                TimeBonus bonus = UnityEngine.Object.Instantiate(res);
                bonus.gameObject.SetActive(true);
                bonus.transform.position = spawnPos;
                Vector3 force = pocket.EjectDirection.RandomDirection;
                // Adding the direction's magnitude as upward velocity gives every pickup a 45
                // degree or steeper upward arc whatever the eject direction is.
                force = force + (force.magnitude * Vector3.up);
                bonus.Body.velocity = force * Properties.BonusItemSpawnVelocity;
            }
        }

        /// <summary>
        /// Used by the penalty paths: white ball potted and black ball potted too early.
        /// </summary>
        private void KillCombo()
        {
            this.comboCount = 0;
            this.comboTimer = 0f;
        }

        /// <summary>
        /// Potting the bonus ball only marks it Potted, which at the act's end selects the bonus
        /// level. Any other ball lowers the count, forwards to a bonus level controller, extends
        /// the combo and spawns clocks.
        /// </summary>
        override public void OnBallPotted(BallPerson ball, TablePoly.TableHole pocket)
        {
            if (ball == this.bonusBall)
            {
                CameraManager.instance.RemoveFocusItem(ball.rb.gameObject);

                bonusBallState = BonusBallStates.Potted;
                EndlessModeCanvasController.instance.FlashBigText(PoolPanicLanguage.GetText(PoolPanicLanguage.Words.GotBonusBall_GOTBONUSBALL));
                Rugs.SFXController.Play("BONUS_BALL_AWARD", LevelController.instance.audioSourceNoneLooping);
            }
            else
            {
                this.ballsRemaining--;
                this.totalBallsPotted++;

                // Per-ball reward shrinks by TimeLossPerAct for each act played, rounded down,
                // never below 1 second.
                int timeToAdd = this.Properties.DefaultBallBonusTime;
                timeToAdd -= Mathf.FloorToInt(this.actsPlayed * this.Properties.TimeLossPerAct);

                if (timeToAdd < 1)
                {
                    timeToAdd = 1;
                }

                if (this.currentBonusLevelController != null)
                {
                    this.currentBonusLevelController.OnBallPotted(ball, pocket);
                }

                IncreaseCombo(1);
                // Combo beyond 3 adds extra seconds, for example combo 5 adds 2. A pot with no
                // pocket uses the pocket closest to the ball.
                SpawnClock(pocket == null ? TableManager.instance.GetClosestPocket(ball.GetPosition()) : pocket, timeToAdd, this.comboCount - 3);
            }

            // The bonus ball appears once two or fewer balls remain, 12 units above the world
            // origin, and is tracked by the camera until potted or flown.
            if (this.BallsRemaining <= 2 && bonusBallState == BonusBallStates.ReadyToSpawn)
            {
                bonusBallTimer = Properties.bonusBallDuration;
                bonusBall = LevelController.instance.CreateBallSimple(Vector3.up * 12f, BallPerson.BallPersonType.Bonus);
                bonusBallState = BonusBallStates.Spawned;
                EndlessModeCanvasController.instance.FlashBigText(PoolPanicLanguage.GetText(PoolPanicLanguage.Words.BonusBall_BONUSBALL));

                CameraManager.instance.AddFocusItem(bonusBall);
            }

            PocketFlareFlyToBlackBall flyToBlackFlare = null;

            // The last countable ball arms the black ball and sends a flare toward it, from the
            // pocket or from the ball itself when there is no pocket; earlier pots send a white
            // flare showing the number left.
            if (this.ballsRemaining <= 0)
            {
                this.blackBall.respawn = false;
                LevelController.instance.ActivateBlackBall(PocketFlareFlyToBlackBall.defaultColor, false);

                if (pocket != null)
                {
                    flyToBlackFlare = PocketFlareFlyToBlackBall.Create(pocket.holeMarker);
                }
                else
                {
                    flyToBlackFlare = PocketFlareFlyToBlackBall.Create(ball.rb.gameObject);
                }
            }
            else
            {
                if (pocket != null)
                {
                    flyToBlackFlare = PocketFlareFlyToBlackBall.Create(pocket.holeMarker, false, Color.white);
                }
            }

            if (flyToBlackFlare != null)
            {
                flyToBlackFlare.showThisNumber = this.ballsRemaining;
            }
        }

        /// <summary>
        /// A bonus level controller can claim the white pot by returning true, which skips the
        /// penalty; otherwise it counts as a self pot, costs a life or time, and ends the combo.
        /// Respawn is set first in both cases.
        /// </summary>
        public override void OnWhiteBallPotted(WhiteBallController ball, TablePoly.TableHole pocket)
        {
            ball.ballPerson.respawn = true;

            if (this.currentBonusLevelController != null
                && this.currentBonusLevelController.OnWhiteBallPotted(ball, pocket))
            {
                return;
            }

            this.totalSelfPots += 1;
            this.TakeLife(ball);
            this.KillCombo();
        }

        /// <summary>
        /// Used when a bonus level keeps the table: registers every ball without a white ball
        /// controller, counts the non-black ones and remembers the black one.
        /// </summary>
        private void AddExistingBalls()
        {
            for (int i = 0; i < BallManager.Instance.ballPersonList.Count; i++)
            {
                BallPerson bp = BallManager.Instance.ballPersonList[i];
                if (bp.whiteBallController == null)
                {
                    LevelController.instance.AddExistingBall(bp);

                    if (bp.ballPersonType != BallPerson.BallPersonType.Black)
                    {
                        ballsRemaining++;
                    }
                    else
                    {
                        this.blackBall = bp;
                        this.blackBall.respawn = true;
                    }
                }
            }
        }

        /// <summary>
        /// Clears the table for a new level; white balls are the only type kept.
        /// </summary>
        private void DestroyAllButWhiteBall()
        {
            BallPerson[] bps = (BallPerson[])BallPerson.FindObjectsOfType(typeof(BallPerson));

            for (int i = 0; i < bps.Length; i++)
            {
                if (bps[i].ballPersonType != BallPerson.BallPersonType.White)
                {
                    Destroy(bps[i].gameObject);
                }
            }
        }

        /// <summary>
        /// Moves to the next table. It advances the act state, picks and loads a scene, then resets
        /// the table and fills it from the point budget. Last it runs the countdown and drops the
        /// player in, and only then restarts the clock.
        /// </summary>
        private IEnumerator LoadNextLevel()
        {
            // Waits for the end of the frame first so a free grab in progress can complete.
            yield return new WaitForEndOfFrame(); // So that free grab completes.
            EndlessModeCanvasController.instance.gameObject.SetActive(true);

            this.stopClock = true;
            this.levelNumber++;

            this.levelEnded = false;

            string levelName = null;

            if (this.currentArea == null)
            {
                this.currentArea = this.Properties.Areas[0];
            }

            var anims = UnityEngine.Camera.main.GetComponentsInChildren<Animator>();
            if (anims != null)
            {
                for (int i = 0; i < anims.Length; i++)
                {
                    // Background animators on the main camera are stopped when the save data asks
                    // for a frozen background.
                    anims[i].speed = GameController.Instance.saveData.freezePanicModeBG ? 0f : 1f;
                }
            }

            this.currentLevelInAct++;

            // At the end of an act: a normal act goes to the bonus level if the bonus ball was
            // potted, otherwise to an intermission; a bonus level goes to an intermission; any
            // other type starts the next act as normal.
            if (this.currentLevelInAct >= this.Properties.LevelsPerAct)
            {
                if (currentLevelType == LevelType.Bonus)
                {
                    levelName = "level_endless_intermission";
                    currentLevelType = LevelType.Intermission;
                }
                else if(this.currentLevelType == LevelType.Normal)
                {
                    if (bonusBallState == BonusBallStates.Potted)
                    {
                        levelName = "level_endless_bonus1";
                        currentLevelType = LevelType.Bonus;
                    }
                    else
                    {
                        levelName = "level_endless_intermission";
                        currentLevelType = LevelType.Intermission;
                    }
                }
                else
                {
                    this.currentLevelType = LevelType.Normal;

                    this.currentBonusLevelController = null;

                    this.actsPlayed++;

                    // Loop mode wraps acts and raises results below ActLoop up to it. With
                    // ActCount 5 and ActLoop 2, actsPlayed 5, 6 and 7 give 0, 1 and 2, so all
                    // three become act 2. The other mode stops at the last act.
                    if (this.Properties.ActRepeat == EndlessModeProperties.ActRepeatType.Loop)
                    {
                        this.currentAct = this.actsPlayed % this.Properties.ActCount;

                        if (this.currentAct < this.Properties.ActLoop)
                        {
                            this.currentAct = this.Properties.ActLoop;
                        }
                    }
                    else
                    {
                        this.currentAct = Mathf.Min(this.actsPlayed, this.Properties.ActCount - 1);
                    }

                    // Can't play the same area twice in a row.
                    List<AreaData> availableAreas = this.Properties.GetAreasForAct(this.currentAct);
                    for (int i = 0; i < availableAreas.Count; i++)
                    {
                        if (availableAreas[i].Name == this.currentArea.Name)
                        {
                            availableAreas.RemoveAt(i);
                            break;
                        }
                    }

                    // The area is picked with the seeded generator from the act's list after the
                    // current area is taken out.
                    this.currentArea = availableAreas[this.rng.Next(0, availableAreas.Count)];
                    this.currentLevelInAct = 0;
                    this.maxComboForAct = 0;
                    this.bonusBallState = BonusBallStates.NotSpawned;
                    Debug.Log("Stage " + this.actsPlayed);

                    // After act 10 each new act moves the normal rate 20 percent of the way toward
                    // 1, for example 0.5 to 0.6, and the low-time rate 15 percent toward the
                    // normal rate.
                    if (this.actsPlayed > 10)
                    {
                        timeMultiplier = Mathf.Lerp(timeMultiplier, 1f, 0.2f);
                        timeMultiplierLowTime = Mathf.Lerp(timeMultiplierLowTime, timeMultiplier, 0.15f);
                    }
                    else if (this.actsPlayed == 9)
                    {
                        PoolPanicAchievementManager.SetAchievement(PoolPanicAchievementManager.PPAchievements.ENDLESS_LEVEL_10);
                    }
                }
            }

            if (this.currentLevelType == LevelType.Normal)
            {
                // Only normal levels count toward levelsPlayed, which drives the displayed level
                // number, the budget and ball eligibility.
                this.levelsPlayed++;
            }

            // Check if we need to spawn the bonus ball.
            if (this.currentLevelType == LevelType.Normal && this.bonusBallState == BonusBallStates.NotSpawned)
            {
                // Each normal level has a 1 in LevelsPerAct chance to arm the bonus ball, and the
                // last level of an act arms it whenever it is still NotSpawned.
                if (this.rng.Next(0, this.Properties.LevelsPerAct) == 0
                    || this.currentLevelInAct >= (this.Properties.LevelsPerAct - 1))
                {
                    this.bonusBallState = BonusBallStates.ReadyToSpawn;
                }
            }

            if (levelName == null)
            {
                // Picks a table number from 1 to LevelCount other than the last one used: the draw
                // covers LevelCount-1 values and those at or above tableNumber shift up by one.
                // With LevelCount 4 and tableNumber 2 the results are 1, 3 or 4.
                int id = this.rng.Next(0, this.currentArea.LevelCount - 1) + 1;
                if (id >= this.tableNumber)
                {
                    id++;
                }

                levelName = "level_endless_" + this.currentArea.Name + id;
                this.tableNumber = id;
            }

            // The first level runs in the scene Load already opened, so only later levels load
            // their scene here.
            if (levelNumber > 1)
            {
                SceneManager.LoadScene("_scenes/Endless/" + levelName);
            }

            if (this.OnLevelLoad != null)
            {
                this.OnLevelLoad(levelName, this.currentLevelType);
            }

            // Intermissions stop here without setting up a table or restarting the clock; GoNext
            // starts the next level.
            if (this.currentLevelType == LevelType.Intermission)
            {
                yield break;
            }

            yield return new WaitForEndOfFrame();

            LevelController.instance.Reset();
            this.LoadCheats();

            this.ballsRemaining = 0;
            this.blackBall = null;

            // Without a bonus controller the table is always cleared; a bonus controller can ask
            // to keep the existing balls.
            if (this.currentBonusLevelController == null || this.currentBonusLevelController.ShouldClearTable())
            {
                this.DestroyAllButWhiteBall();
            }
            else
            {
                this.AddExistingBalls();
            }

            BonusChest[] chests = UnityEngine.Object.FindObjectsOfType<BonusChest>();
            for (int i = 0; i < chests.Length; i++)
            {
                // Each chest gets its own generator seeded from the main one, so chest results
                // also follow the run's seed.
                chests[i].RNG = new System.Random(rng.Next());
            }

            // Move player to starting position.
            if (WhiteBallController.P1 != null)
            {
                if (currentBonusLevelController != null)
                {
                    WhiteBallController.P1.ballPerson.rb.position = currentBonusLevelController.GetStartSpot();
                }
                else
                {
                    WhiteBallController.P1.ballPerson.rb.position = LevelController.instance.GetCentreSpotOnTable();
                }

                // After the short wait the player's motion is reset and it is hidden and frozen
                // until the countdown ends.
                yield return new WaitForSeconds(0.1f);
                WhiteBallController.P1.ballPerson.ResetMotionAndAnim();

                WhiteBallController.P1.ballPerson.playAnimation(KEY.Hide, 0);
                WhiteBallController.P1.ballPerson.freeze = true;
            }

            // The budget grows linearly with normal levels played: with StartingPoints 10 and
            // PointsPerLevel 2, level 4 gets 10 + 3 * 2 = 16. Fixed spots are paid first, then
            // props, then random balls from what is left.
            int budget = ((this.LevelsPlayed - 1) * this.Properties.PointsPerLevel) + this.Properties.StartingPoints;

            if (this.currentLevelType == LevelType.Normal)
            {
                budget = this.SpawnBallFormation(budget);

                if (this.levelNumber > 1)
                {
                    // Time bonus per new level shrinks by one second per level played, for example
                    // 10 - 3 = 7 on level 4; once it reaches zero or less ExtendTime ignores it.
                    ExtendTime((int)Properties.TimeBonusPerLevel - (this.LevelsPlayed - 1));
                }
            }

            budget = this.SpawnProps(budget);

            this.SpawnBalls(budget);

            // If spawning left nothing countable but a black ball exists, such as a prop holding
            // only the black ball, it is armed at once.
            if (this.ballsRemaining == 0 && this.blackBall != null)
            {
                this.blackBall.respawn = false;
                LevelController.instance.ActivateBlackBall(PocketFlareFlyToBlackBall.defaultColor, false);
            }

            VignetteController.instance.TweenToFullScreenOverlayColor(Color.clear, 1f, 0.0f);

            if (this.currentLevelType == LevelType.Bonus)
            {
                EndlessModeCanvasController.instance.FlashBigText(PoolPanicLanguage.GetText(PoolPanicLanguage.Words.Bonus) + "!");
            }
            else
            {
                EndlessModeCanvasController.instance.FlashBigText(PoolPanicLanguage.GetText(PoolPanicLanguage.Words.Level) + " " + this.LevelsPlayed);
            }

            yield return new WaitForSeconds(1f);

            Rugs.SFXController.Play("ENDLESS_START_COUNTDOWN", LevelController.instance.audioSourceNoneLooping);
            this.countDown = 3;
            // Shows 3, 2, 1 one second apart, then GO.
            while (this.countDown > 0)
            {
                EndlessModeCanvasController.instance.FlashBigText(this.countDown.ToString());
                yield return new WaitForSeconds(1f);
                this.countDown--;
            }

            EndlessModeCanvasController.instance.FlashBigText(PoolPanicLanguage.GetText(PoolPanicLanguage.Words.GO) + "!");

            if (WhiteBallController.P1 != null)
            {
                WhiteBallController.P1.ballPerson.freeze = false;
                WhiteBallController.P1.ballPerson.playAnimation(KEY.Roll, 0);
                yield return new WaitForSeconds(0.1f);
                // Drops the player onto the table with a downward impulse, puffing smoke every 0.1
                // s until it is within 8 units of the table height.
                WhiteBallController.P1.ballPerson.rb.AddForce(Vector3.down * 100f, ForceMode.Impulse);

                while (WhiteBallController.P1.ballPerson.GetPosition().y > TableManager.instance.GetTableY() + 8f)
                {
                    yield return new WaitForSeconds(0.1f);
                    WhiteBallController.P1.ballPerson.smokeEmitter.Emit(2);
                }

                CameraManager.instance.ApplyScreenShake(3f);
                WhiteBallController.P1.ballPerson.smokeEmitter.Emit(5);
            }

            this.stopClock = false;
        }

        /// <summary>
        /// Fills each prop spot on the table. A spot with a debug prop name always gets that prop,
        /// skipping its chance and the budget test. Otherwise it rolls ChanceOfSpawning and picks
        /// among props of the spot's exact width and height. Returns the budget left.
        /// </summary>
        private int SpawnProps(int budget)
        {
            PropLocation[] locations = UnityEngine.Object.FindObjectsOfType<PropLocation>();
            List<PropData> possibleProps = this.Properties.PropSpawnTable[this.currentArea.Name];

            // Groups the area's props by width, then height, so each spot can look up props of its
            // exact size.
            var lookup = new Dictionary<int, Dictionary<int, List<PropData>>>();
            for (int i = 0; i < possibleProps.Count; i++)
            {
                PropData prop = possibleProps[i];

                if (!lookup.ContainsKey(prop.Width))
                {
                    lookup[prop.Width] = new Dictionary<int, List<PropData>>();
                }

                if (!lookup[prop.Width].ContainsKey(prop.Height))
                {
                    lookup[prop.Width][prop.Height] = new List<PropData>();
                }

                lookup[prop.Width][prop.Height].Add(prop);
            }

            for (int i = 0; i < locations.Length; i++)
            {
                PropLocation location = locations[i];
                List<PropData> spawnableHere = null;
                try
                {
                    // A size with no props throws on lookup and leaves spawnableHere null, so that
                    // spot spawns nothing.
                    spawnableHere = new List<PropData>(lookup[location.Width][location.Height]);
                }
                catch (System.Exception)
                {
                }

                if (location.DebugPropName != null && location.DebugPropName.Length > 0)
                {
                    PropData debugProp = Properties.GetPropByName(location.DebugPropName);
                    if (!debugProp.DontDuplicate || !DoesPropTypeExist(debugProp))
                    {
                        SpawnProp(location, debugProp, ref budget);
                    }
                }
                else
                if (spawnableHere != null && spawnableHere.Count > 0 && this.RNG.NextDouble() < location.ChanceOfSpawning)
                {
                    PropData propToSpawn = null;

                    // Spawn the first valid prop using the method below:
                    // 1) Select a valid prop that won't exceed the budget
                    // 2) Check if the prop has no duplicates and if so if one already exists.
                    // 3) If a valid prop cannot be found, skip spawning in the prop.                    
                    while (propToSpawn == null && spawnableHere.Count > 0)
                    {
                        int pos = this.RNG.Next(0, spawnableHere.Count);
                        PropData candidantProp = spawnableHere[pos];
                        spawnableHere.RemoveAt(pos);
                        if (candidantProp.Cost <= budget)
                        {
                            if (!candidantProp.DontDuplicate || !DoesPropTypeExist(candidantProp))
                            {
                                propToSpawn = candidantProp;
                            }
                        }
                    }

                    // Spawn the prop and ready it for level start.
                    // 1. Position the Prop at the spawns spot
                    // 2. Spawn the balls in the Prop
                    // 3. Add the balls to the balls remaining count.
                    // 4. Keep track of the black ball if the prop holds it.
                    if (propToSpawn != null)
                    {
                        SpawnProp(location, propToSpawn, ref budget);
                    }
                }
            }

            return budget;
        }

        /// <summary>
        /// Scans every Prop in the scene and compares its Type string with the data's Name; used to
        /// enforce DontDuplicate.
        /// </summary>
        private bool DoesPropTypeExist(PropData propType)
        {
            foreach (Prop prop in GameObject.FindObjectsOfType<Prop>())
            {
                if (prop.Type == propType.Name)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Places the prop, deducts its cost from the caller's budget and registers the balls built
        /// into it, counting all but the black ball. The budget can go negative when the debug path
        /// skips the cost check.
        /// </summary>
        private void SpawnProp(PropLocation location, PropData prop, ref int budget)
        {
            Prop instance = UnityEngine.Object.Instantiate(prop.PropPrefab);
            instance.Type = prop.PropPrefab.name;
            instance.transform.position = location.Position;
            budget = budget - prop.Cost;

            // Spawn the balls within the prop.
            for (int blInstanceId = 0; blInstanceId < instance.Balls.Length; blInstanceId++)
            {
                BallPerson bp = instance.Balls[blInstanceId];
				LevelController.instance.AddExistingBall(bp);
                RandomHatForBall(bp);

                if (bp.ballPersonType == BallPerson.BallPersonType.Black)
                {
                    this.blackBall = bp;
                    this.blackBall.respawn = true;
                }
                else
                {
                    this.ballsRemaining++;
                }
            }
        }

        /// <summary>
        /// Fills fixed-type ball spots in scene order, each with a random type from the spot's
        /// list, 6 units above its centre. Non-black balls deduct their cost. The loop stops once
        /// the budget reaches zero or less, leaving later fixed spots empty.
        /// </summary>
        private int SpawnBallFormation(int budget)
        {
            BallLocation[] locations = UnityEngine.Object.FindObjectsOfType<BallLocation>();
            foreach (BallLocation location in locations)
            {
                if (location.AnyType)
                {
                    continue;
                }

                BallPerson.BallPersonType type = location.BallTypes[this.RNG.Next(0, location.BallTypes.Length)];
                this.SpawnBall(type, location.CentrePosition + (Vector3.up * 6.0f));

                this.ballsRemaining++;
                if (type != BallPerson.BallPersonType.Black)
                    if (!this.Properties.BallsByType.ContainsKey(type))
                        throw new Exception("Ball type " + type + " has no data, go add it");
                    else
                        budget -= this.Properties.BallsByType[type].Cost; ;

                if (budget <= 0)
                {
                    break;
                }
            }

            return budget;
        }

        /// <summary>
        /// Builds the list of ball types for a table, from the bonus controller or from a weighted
        /// random pool for the area. The balls go onto free any-type spots, then random empty spots
        /// once those run out.
        /// </summary>
        private void SpawnBalls(int budget)
        {
            List<BallPerson.BallPersonType> things = new List<BallPerson.BallPersonType>();

            if (this.currentBonusLevelController != null)
            {
                things = currentBonusLevelController.BallsToSpawn();
            }
            else
            {
                Dictionary<BallPerson.BallPersonType, int> ballCounters = new Dictionary<BallPerson.BallPersonType, int>();

                BallData[] scaryBallTable = this.Properties.SpawnTable[this.currentArea.Name].ToArray();

                List<int> valids = new List<int>();
                int closest = int.MaxValue;
                for (int k = 0; k < scaryBallTable.Length; k++)
                {
                    BallData ballData = scaryBallTable[k];
                    if (!valids.Contains(ballData.Rarity)) valids.Add(ballData.Rarity);
                    if (ballData.Cost < closest) closest = ballData.Cost;
                }

                // Pool size scales with how many of the cheapest ball the budget could buy; an
                // empty spawn table leaves closest at int.MaxValue and this at zero.
                int forEntries = Mathf.FloorToInt(budget / closest);
                int lcm = Maath.LCM(valids.ToArray());

                List<BallData> considering = new List<BallData>();
                for (int k = 0; k < scaryBallTable.Length; k++)
                {
                    BallData ballData = scaryBallTable[k];
                    // Weights entries inversely to Rarity using the LCM of all rarities. With
                    // rarities 1 and 3 the LCM is 3, so they get 3 and 1 copies per forEntries;
                    // with forEntries 6 that is 18 and 6 copies.
                    int n = Mathf.FloorToInt(lcm / ballData.Rarity) * forEntries;

                    for (int f = 0; f < n; f++)
                    {
                        considering.Add(ballData);
                    }
                }

                while (budget > 0 && considering.Count > 0)
                {

                    int id = this.rng.Next(0, considering.Count);

                    BallData entry = considering[id];
                    considering.RemoveAt(id);

                    // A draw is kept only if affordable, under its MaxCount (0 means no cap) and
                    // under its MaxRatio of the balls counted so far (below 0.1 means no cap), and
                    // if its EarliestLevel has been reached. Rejected draws are still removed from
                    // the pool.
                    if (entry.Cost <= budget &&
                        (entry.MaxCount == 0 || !ballCounters.ContainsKey(entry.Type) || (entry.MaxCount > ballCounters[entry.Type])) &&
                        (entry.MaxRatio < 0.1f || !ballCounters.ContainsKey(entry.Type) || ((float)ballCounters[entry.Type] / (float)ballsRemaining < entry.MaxRatio)) &&
                        (entry.EarliestLevel <= levelsPlayed))
                    {
                        budget -= entry.Cost;

                        if (!ballCounters.ContainsKey(entry.Type)) ballCounters[entry.Type] = 1;
                        else ballCounters[entry.Type]++;
                        things.Add(entry.Type);
                        ballsRemaining++;
                    }
                }
                
                // A black ball is added only when neither the formation nor a prop supplied one.
                if (blackBall == null)
                {
                    things.Add(BallPerson.BallPersonType.Black);
                }
            }

            List<BallLocation> locations = new List<BallLocation>(UnityEngine.Object.FindObjectsOfType<BallLocation>());
            for (int i = 0; i < locations.Count; i++)
            {
                BallLocation location = locations[i];
                // Fixed-type spots were filled by SpawnBallFormation, so only any-type spots stay
                // as targets here.
                if (!location.AnyType)
                {
                    locations.RemoveAt(i);
                    i--;
                }
            }

            for (int i = 0; i < things.Count; i++)
            {
                BallPerson.BallPersonType type = things[i];

                if (locations.Count > 0)
                {
                    int lid = this.RNG.Next(0, locations.Count);
                    Vector3 position = locations[lid].CentrePosition + (Vector3.up * 6.0f);
                    locations.RemoveAt(lid);
                    this.SpawnBall(type, position);
                }
                else
                {
                    this.SpawnBall(type);
                }
            }
        }

        /// <summary>
        /// A zero vector means no position was given and picks a random empty spot with the seeded
        /// generator, so a ball cannot be asked for at exactly the origin.
        /// </summary>
        private BallPerson SpawnBall(BallPerson.BallPersonType ballType, Vector3 position = new Vector3())
        {
            if (position == new Vector3())
            {
                position = LevelController.instance.GetRandomEmptySpotOnTable(false, this.rng);
            }

            BallPerson bp = LevelController.instance.CreateBallSimple(position, ballType, -1, true);
            if (ballType == BallPerson.BallPersonType.Black)
            {
                this.blackBall = bp;
                this.blackBall.respawn = true;
            }

            RandomHatForBall(bp);

            return bp;
        }



        /// <summary>
        /// A ball coming back adds to the remaining count, and if the black ball has isMagic set it
        /// is deactivated again so it must be re-earned.
        /// </summary>
        public override void OnBallResurrected(BallPerson ball)
        {
            if (blackBall != null)
            {
                ballsRemaining++;
                if (blackBall.isMagic)
                {
                    LevelController.instance.DeActivateBlackBall(PocketFlareFlyToBlackBall.defaultColor);
                }
            }
        }

        public override void AddLife(WhiteBallController ball = null)
        {
            this.lives++;
        }

        /// <summary>
        /// Applies the configured white pot penalty. Fixed mode removes TimeLostOnWhitePot. Percent
        /// mode removes a rounded-down share, so 30 s at 0.2 loses 6. Life mode removes a life and
        /// returns whether any remain. The time modes always return true.
        /// </summary>
        public override bool TakeLife(WhiteBallController ball = null)
        {
            if (this.Properties.actionOnWhitePot == EndlessModeProperties.WhiteBallPotActions.LoseTimeFixed)
            {
                this.timeRemaining -= this.Properties.TimeLostOnWhitePot;
                EndlessModeCanvasController.instance.TimeBonus(-this.Properties.TimeLostOnWhitePot);
            }
            else if (this.Properties.actionOnWhitePot == EndlessModeProperties.WhiteBallPotActions.LoseTimePercent)
            {
                int tl = Mathf.FloorToInt(this.timeRemaining * this.Properties.TimePercentLostOnWhitePot);
                this.timeRemaining -= tl;
                EndlessModeCanvasController.instance.TimeBonus(-tl);
            }
            else if (this.Properties.actionOnWhitePot == EndlessModeProperties.WhiteBallPotActions.LoseLife)
            {
                this.lives--;

                return this.lives > 0;
            }

            return true;
        }

        /// <summary>
        /// Potting the black ball after every countable ball is gone opens that pocket as the exit
        /// and stops the clock; a running combo also gains one. Potting it early costs a life or
        /// time and ends the combo.
        /// </summary>
        public override void OnBlackBallPotted(BallPerson ball, TablePoly.TableHole pocket)
        {
            if (this.BlackBallReadyToPot)
            {
                LevelController.instance.ActivatePocket(pocket, ball.GetPosition(), WhiteBallController.P1, false, true);

                this.stopClock = true;

                if (this.currentBonusLevelController != null)
                {
                    this.currentBonusLevelController.OnBlackBallPotted(ball, pocket);
                }

                if (comboCount > 0)
                {
                    IncreaseCombo(1);
                }
            }
            else
            {
                this.TakeLife();
                this.KillCombo();
            }
        }

        /// <summary>
        /// Gives a hatless ball that has a hat container a random hat from Properties, using
        /// Unity's random generator instead of the seeded one. The hat-hole hat is kept for the
        /// black ball. A hat the ball cannot wear, or one the save data has not marked as worn, is
        /// destroyed.
        /// </summary>
        void RandomHatForBall(BallPerson bp)
        {
            //potting hats
            if (bp.hat == null && bp.hatContainer != null)
            {
                int HatRandomiser = UnityEngine.Random.Range(0, this.Properties.hatsList.Length);

                if (this.Properties.hatsList[HatRandomiser] != null)
                {
                    if (this.Properties.hatsList[HatRandomiser].name == "hat-hole" && bp.ballPersonType != BallPerson.BallPersonType.Black)
                    {
                        //headless-horseman hat can only be worn by the black ball
                        return;
                    }

                    GameObject thisHat = GameObject.Instantiate(this.Properties.hatsList[HatRandomiser]);

                    if (thisHat != null)
                    {
                        BallHat hat = thisHat.gameObject.GetComponent<BallHat>();
                        // Miner hats stay on while the ball rolls; others do not.
                        hat.keepOnForRoll = hat.HatType == BallHat.HatTypes.MINER;

                        if (hat.CheckCanWearHat(bp) && GameController.Instance.saveData.HasHatBeenWorn(hat.HatResourceHash))
                        {
                            hat.transform.position = bp.GetPosition() + Vector3.up * 3;
                            hat.PutHatOnBall(bp, true);
                        }
                        else
                        {
                            GameObject.Destroy(thisHat);
                        }
                    }
                }
            }
        }

        public override void OnWhiteBallExit(WhiteBallController ball)
        {
            this.EndLevel(true);
        }

        /// <summary>
        /// Runs once per level: levelEnded blocks repeat calls until LoadNextLevel clears it. All
        /// balls freeze, the screen fades white on success or red on failure, and DoLevelEnd runs
        /// before OnLevelEnd listeners are told.
        /// </summary>
        public override void EndLevel(bool success)
        {
            if (this.levelEnded)
            {
                return;
            }

            this.levelEnded = true;

            for (int i = 0; i < BallManager.Instance.ballPersonList.Count; i++)
            {
                BallPerson bp = BallManager.Instance.ballPersonList[i];
                bp.freeze = true;
            }

            if (VignetteController.instance != null)
            {
                if (success)
                {
                    VignetteController.instance.TweenToFullScreenOverlayColor(Color.white, 1f, 0.0f);
                }
                else
                {
                    VignetteController.instance.TweenToFullScreenOverlayColor(Color.red, 1f, 0.0f);
                }
            }

            this.StartCoroutine(this.DoLevelEnd(success));

            if (this.OnLevelEnd != null)
            {
                this.OnLevelEnd();
            }
        }

        /// <summary>
        /// On failure the player turns sad and after a second is knocked over and launched upward.
        /// After two seconds in total the results are copied to the static fields. Success then
        /// runs LoadNextLevel to completion; failure writes the results into the save data and
        /// loads the game over scene on top.
        /// </summary>
        private IEnumerator DoLevelEnd(bool levelSuccess)
        {
            if (!levelSuccess)
            {
                WhiteBallController.P1.ballPerson.playFaceAnimation(KEY.Sad);
            }

            yield return new WaitForSeconds(1f);

            if (!levelSuccess)
            {
                WhiteBallController.P1.ballPerson.freeze = false;
                WhiteBallController.P1.ballPerson.attemptKnockOver();
				WhiteBallController.P1.ballPerson.rb.velocity = Vector3.up * 500f;
				WhiteBallController.P1.ballPerson.speed = 100f;
            }

            yield return new WaitForSeconds(1f);

            LastLevelsPlayed = LevelsPlayed;
            LastLevelsPlayedChalk = ChalkCube.pottedCount;
            if (levelSuccess)
            {
				yield return this.StartCoroutine(this.LoadNextLevel());
            }
            else
            {
                GameController.Instance.saveData.panicModeBestLevel = LastLevelsPlayed;
                GameController.Instance.saveData.panicModeBestLevelWithChalk = LastLevelsPlayedChalk;
                GameController.CheckForSaveChangesAndStartCountDown();
                SceneManager.LoadScene("_scenes/Endless/level_endless_gameover", LoadSceneMode.Additive);
            }
        }

        /// <summary>
        /// Starts the next level; needed after an intermission, where LoadNextLevel stops early.
        /// </summary>
        public void GoNext()
        {
            this.StartCoroutine(this.LoadNextLevel());
        }

        /// <summary>
        /// Stays set until LoadNextLevel starts a new act, which clears it.
        /// </summary>
        internal void SetBonusController(BonusLevel bonusLevel)
        {
            this.currentBonusLevelController = bonusLevel;
        }

        /// <summary>
        /// Zero or negative bonuses are ignored. Time is capped at MaxTime, but the canvas is shown
        /// the full requested bonus even when the cap cut it.
        /// </summary>
        public void ExtendTime(int timeBonus)
        {
            if (timeBonus <= 0)
            {
                return;
            }

            timeRemaining += timeBonus;

            if (this.timeRemaining > this.Properties.MaxTime)
            {
                this.timeRemaining = this.Properties.MaxTime;
            }

            EndlessModeCanvasController.instance.TimeBonus(timeBonus);
        }
    }
}
