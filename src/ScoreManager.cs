/*
 * Tracks one run's score, elapsed time and combo multiplier. Stunts and destroyed obstacles add
 * datasheet scores into a pending delayed score, scaled by the current combo multiplier and the
 * coin doubler. Each of these events restarts a coroutine, and when it completes after
 * multiplierDuration seconds it banks the pending amount into the normal score and drops the combo
 * back to 1. Pickups and checkpoints add straight to the banked score. A checkpoint snapshot lets
 * Reset either restore the last checkpoint or start over while carrying the retry count.
 */
using System.Collections;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

public class ScoreManager : MonoBehaviour{
    #region Public variables
    /// <summary>
    /// Seconds without a new stunt or destroyed obstacle before the pending score is banked and the
    /// combo resets.
    /// </summary>
    [SerializeField]
    public float multiplierDuration = 2;
    #endregion

    #region Un-exposed Public Properties
    /// <summary>
    /// Banked score only; amounts still waiting in DelayedScore are left out until
    /// DelayedScoreAdder or OnFinishReached folds them in.
    /// </summary>
    public ObscuredLong NormalScore => currentScoreData.normalScore;
    public ObscuredFloat GameTime => currentGameTime;
    public ObscuredBool DidCollectDiamond => currentScoreData.didCollectDiamond;
    public ObscuredLong DelayedScore => currentScoreData.delayedScore;
    public bool HasPowerupMultiplayer => hasPowerupMultiplier;
    public ObscuredInt CoinDoublerMultiplier => coinDoublerMultiplier;

    #endregion

    #region Private variables
    private bool isTimerRunning;
    /// <summary>
    /// Elapsed seconds since startGameTime; Update refreshes it only while the timer runs, so it
    /// stays frozen while the timer is stopped.
    /// </summary>
    private ObscuredFloat currentGameTime = (ObscuredFloat)0f;
    /// <summary>
    /// Upper bound for activeMultiplier; it stays at 5 until SetMultiplierCap finds a character
    /// stat effect.
    /// </summary>
    private ObscuredInt multiplierCap = (ObscuredInt)5;
    /// <summary>
    /// Combo value applied to the next stunt or obstacle; it starts at 1 and rises by one per
    /// scoring event, up to multiplierCap.
    /// </summary>
    private ObscuredInt activeMultiplier;
    private bool hasPowerupMultiplier;
    /// <summary>
    /// 1 normally and 2 while the powerup multiplier is on; every score gain in this class is
    /// multiplied by it.
    /// </summary>
    private ObscuredInt coinDoublerMultiplier;
    /// <summary>
    /// Handle to the running DelayedScoreAdder, so that a new scoring event can cancel its
    /// countdown and restart it.
    /// </summary>
    private Coroutine delayedScoreCoroutine;
    private ObscuredFloat startGameTime;
    private ScoreData currentScoreData;
    /// <summary>
    /// Snapshot taken at the last checkpoint with the pending score already banked; Reset restores
    /// currentScoreData from it.
    /// </summary>
    private ScoreData checkpointScoreData;
    #endregion

    #region Public structs
    /// <summary>
    /// Per-attempt counters; because this is a struct, the copy constructor and assignment produce
    /// independent copies, so later play does not alter the checkpoint snapshot.
    /// </summary>
    public struct ScoreData{
        public ObscuredLong normalScore;
        public ObscuredLong delayedScore;
        public ObscuredInt checkpointsReached;
        public ObscuredInt obstaclesHit;
        public ObscuredInt pickupsHit;
        public ObscuredInt stuntsDone;
        public ObscuredInt retriesDone;
        public ObscuredBool didCollectDiamond;

        public ScoreData(ScoreData other){
            normalScore = other.normalScore;
            delayedScore = other.delayedScore;
            checkpointsReached = other.checkpointsReached;
            obstaclesHit = other.obstaclesHit;
            pickupsHit = other.pickupsHit;
            stuntsDone = other.stuntsDone;
            retriesDone = other.retriesDone;
            didCollectDiamond = other.didCollectDiamond;
        }

        /// <summary>
        /// Banks the pending score: for example, normal 500 and delayed 120 become normal 620 and
        /// delayed 0.
        /// </summary>
        public void UpdateScore(){
            normalScore += delayedScore;
            delayedScore = (ObscuredLong)0;
        }
    }

    public struct ScoreCollection{
        public ObscuredLong gameScore;
        public ObscuredInt checkpointsReached;
        public ObscuredInt retriesDone;
        public ObscuredInt timeBonus;
        public ObscuredInt retryBonus;
        public ObscuredInt obstacleBonus;
        public ObscuredInt pickupBonus;
        public ObscuredInt stuntCount;
        public ObscuredInt stuntBonus;
        public ObscuredBool didCollectDiamond;

        /// <summary>
        /// CreateScoreCollection sets every bonus to 0, so for its result this total equals
        /// gameScore.
        /// </summary>
        public ObscuredLong GetTotalScore(){
            return gameScore + timeBonus + retryBonus + obstacleBonus + pickupBonus + stuntBonus;
        }
    }
    #endregion

    #region Private Properties
    private PlayerData PlayerData => GameController.PlayerData;
    private ParsedDataSheet DataSheet => GameController.DataSheet;
    #endregion

    #region Unity Functions
    private void Awake(){
        currentScoreData = new ScoreData();
        checkpointScoreData = new ScoreData();
        // Unscaled time, so the clock is not affected by changes to Time.timeScale.
        startGameTime = (ObscuredFloat)Time.unscaledTime;
        coinDoublerMultiplier = (ObscuredInt)1;
        ResetActiveMultiplier();
    }

    private void Update(){
        if (isTimerRunning){
            UpdateTimer();
        }
    }
    #endregion

    /// <summary>
    /// Zeroes the elapsed time; if the timer is running, counting restarts from now, otherwise a
    /// later StartTimer resumes from zero.
    /// </summary>
    public void ResetTimer(){
        currentGameTime = (ObscuredFloat)0;
        if (isTimerRunning){
            startGameTime = (ObscuredFloat)Time.unscaledTime;
        }
    }

    private void UpdateTimer(){
        currentGameTime = (ObscuredFloat)(Time.unscaledTime - startGameTime);
    }

    /// <summary>
    /// Resumes by backdating the start: with 30 s already counted and unscaled time at 100,
    /// startGameTime becomes 70, so counting continues from 30 s. Does nothing if the timer is
    /// already running.
    /// </summary>
    public void StartTimer(){
        if  (!isTimerRunning){
            startGameTime = (ObscuredFloat)(Time.unscaledTime - currentGameTime);
            isTimerRunning = true;
        }
    }

    public void SetPowerupMultiplier(bool enable){
        if (hasPowerupMultiplier == enable) return;

        hasPowerupMultiplier = enable;
        coinDoublerMultiplier = (ObscuredInt)(hasPowerupMultiplier ? 2 : 1);
    }

    public void StopTimer(){
        isTimerRunning = false;
    }

    /// <summary>
    /// Scores the stunt at the combo value in effect before this stunt and returns that value; for
    /// example, score 10, multiplier 3 and doubler 2 add 60 to the pending score, and then the
    /// combo rises.
    /// </summary>
    public ObscuredInt OnStunt(string identifier){
        ObscuredInt multiplier = activeMultiplier;

        currentScoreData.stuntsDone++;
        currentScoreData.delayedScore += DataSheet.Stunts.GetScoreById(identifier) * multiplier * coinDoublerMultiplier;
        
        IncrementActiveMultiplier();

        return multiplier;
    }

    /// <summary>
    /// Follows the same combo flow as OnStunt, but uses the destructables datasheet score and
    /// counts obstacles hit.
    /// </summary>
    public ObscuredInt OnObstacleDestroyed(string identifier){
        ObscuredInt multiplier = activeMultiplier;

        currentScoreData.obstaclesHit++;
        currentScoreData.delayedScore += DataSheet.Destructables.GetScoreById(identifier) * multiplier * coinDoublerMultiplier;

        IncrementActiveMultiplier();

        return multiplier;
    }

    /// <summary>
    /// Reaches its body only if no further stunt or obstacle restarts it within multiplierDuration;
    /// it then banks the score, resets the combo and reports the total to the HUD with the true
    /// flag.
    /// </summary>
    IEnumerator DelayedScoreAdder(){
        yield return CoroutineUtil.WaitForSeconds(multiplierDuration);
        currentScoreData.UpdateScore();
        ResetActiveMultiplier();
        SingleSceneSingleton<LevelManager>.Instance.gameHUDViewController.OnGoldEarned(currentScoreData.normalScore, true);
    }

    /// <summary>
    /// Pickups bypass the combo and the delayed score, and the reported and returned total leaves
    /// out any pending amount.
    /// </summary>
    public ObscuredLong OnItemPickedUp(string pickupIdentifier){
        currentScoreData.pickupsHit++;

        if (pickupIdentifier == "pickup_diamond"){
            currentScoreData.didCollectDiamond = (ObscuredBool)true;
        }else{
            // The amount is the text after the 15-character prefix, and int.Parse throws if that
            // text is not a whole number; the identifier still goes through the datasheet lookup
            // below.
            if (pickupIdentifier.StartsWith("cheat_setscore_")){
                string amount = pickupIdentifier.Substring(15);
                currentScoreData.normalScore += int.Parse(amount) * coinDoublerMultiplier;
            }

            DataGeneral dataObj = DataSheet.General.GetById(pickupIdentifier);
            if (dataObj != null){
                currentScoreData.normalScore += dataObj.rewardData.goldAmount * coinDoublerMultiplier;
            }else{
                Debug.LogError("Unknown pickup!");
                currentScoreData.normalScore += coinDoublerMultiplier;
            }
        }

        SingleSceneSingleton<LevelManager>.Instance.gameHUDViewController.OnGoldEarned(currentScoreData.normalScore, false);
        return currentScoreData.normalScore;
    }

    /// <summary>
    /// Only the banked normalScore becomes gameScore, so any pending delayed score is left out
    /// unless OnFinishReached ran first.
    /// </summary>
    public ScoreCollection CreateScoreCollection(){
        return new ScoreCollection{
            gameScore = currentScoreData.normalScore,
            checkpointsReached = currentScoreData.checkpointsReached,
            retriesDone = currentScoreData.retriesDone,
            timeBonus = (ObscuredInt)0,
            retryBonus = (ObscuredInt)0,
            obstacleBonus = (ObscuredInt)0,
            pickupBonus = (ObscuredInt)0,
            stuntBonus = (ObscuredInt)0,
            stuntCount = currentScoreData.stuntsDone,
            didCollectDiamond = currentScoreData.didCollectDiamond
        };
    }

    /// <summary>
    /// With respawnAtCheckpoint, adds a retry to the snapshot and restores from it. Otherwise it
    /// counts a retry, wipes both score sets and restarts the clock while keeping the count; for
    /// example, 2 retries become 3, or 0 when fullReset is set.
    /// </summary>
    public void Reset(bool fullReset, bool respawnAtCheckpoint){
        ResetActiveMultiplier();

        if (!respawnAtCheckpoint){
            currentScoreData.retriesDone++;
            ObscuredInt retriesDone = currentScoreData.retriesDone;
            if (fullReset){
                retriesDone = (ObscuredInt)0;
            }

            currentScoreData = new ScoreData();
            currentScoreData.retriesDone = retriesDone;
            checkpointScoreData = new ScoreData();
            checkpointScoreData.retriesDone = retriesDone;
            startGameTime = (ObscuredFloat)Time.unscaledTime;
        }else{
            checkpointScoreData.retriesDone++;
            currentScoreData = new ScoreData(checkpointScoreData);
        }
    }

    /// <summary>
    /// The checkpoint branch matches the other overload; the full branch keeps the snapshot's retry
    /// count without adding one, clears the scores and restarts the clock.
    /// </summary>
    public void Reset(bool resetToCheckpoint){
        ResetActiveMultiplier();

        if (!resetToCheckpoint){
            var totalRetries = checkpointScoreData.retriesDone;
            currentScoreData = new ScoreData();
            checkpointScoreData.retriesDone = totalRetries;
            checkpointScoreData = new ScoreData();
            checkpointScoreData.retriesDone = totalRetries;
            startGameTime = (ObscuredFloat)Time.unscaledTime;
        }else{
            checkpointScoreData.retriesDone++;
            currentScoreData = new ScoreData(checkpointScoreData);
        }
    }

    /// <summary>
    /// Level is the skin character's starting third stat plus its upgrades, for example 2 + 3 = 5;
    /// that level's effect value1 is rounded, so 6.4 gives a cap of 6. If any lookup is missing,
    /// the method returns and the previous cap stays.
    /// </summary>
    public void SetMultiplierCap(){
        string id = PlayerData.CharacterSkinSelections.mainSelectedSkin.identifier;
        DataCharacter dataObj = DataSheet.Characters.GetCharacterByIdentifier(id);
        PlayerCharacterUnlock unlockObj = PlayerData.CharacterUnlocks.GetCharacterById(id);
        if (dataObj == null || unlockObj == null) return;

        int level = (int)dataObj.startingStatThree + (int)unlockObj.statThreeUpgradeCounter;
        var upgradeObj = DataSheet.StatUpgrades.GetStatUpgradeForLevel(level);
        if (upgradeObj == null) return;

        var statEffect = upgradeObj.GetStatEffect(true, 3);
        if (statEffect == null) return;

        multiplierCap = (ObscuredInt)Mathf.RoundToInt((float)statEffect.value1);
    }

    /// <summary>
    /// Adds the milestone gold, or 100 if that entry is missing, times the doubler. The snapshot
    /// banks the pending score, while the current data keeps it pending for the coroutine.
    /// </summary>
    public ObscuredLong OnCheckpointReached(){
        var dataObj = GameController.DataSheet.General.GetById("endless_milestone_reward");
        if (dataObj != null){
            currentScoreData.normalScore = currentScoreData.normalScore + dataObj.rewardData.goldAmount * coinDoublerMultiplier;
        }else{
            currentScoreData.normalScore = currentScoreData.normalScore + 100 * coinDoublerMultiplier;
        }

        currentScoreData.checkpointsReached++;
        checkpointScoreData = new ScoreData(currentScoreData);
        checkpointScoreData.UpdateScore();

        return currentScoreData.normalScore;
    }

    /// <summary>
    /// Banks at once so CreateScoreCollection sees the full amount; a DelayedScoreAdder still
    /// running would then bank 0.
    /// </summary>
    public void OnFinishReached(){
        currentScoreData.UpdateScore();
        ResetActiveMultiplier();
    }

    private void ResetActiveMultiplier(){
        activeMultiplier = (ObscuredInt)1;
    }

    /// <summary>
    /// Restarts the banking countdown so that a chain of events is banked together; with the
    /// default cap, the combo runs 1, 2, 3, 4, 5, 5.
    /// </summary>
    private void IncrementActiveMultiplier(){
        if (delayedScoreCoroutine != null){
            StopCoroutine(delayedScoreCoroutine);
        }

        delayedScoreCoroutine = StartCoroutine(DelayedScoreAdder());
        activeMultiplier = (ObscuredInt)Mathf.Min((int)++activeMultiplier, multiplierCap);
    }
}
