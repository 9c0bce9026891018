/*
 * Turns the player's saved level results into social achievements and a leaderboard score. Start
 * pairs the first four pack ids from GameManager with pack-complete and pack-gold achievement ids,
 * and maps level counts to level achievement ids. PostSocialScores then reads 32 levels per pack
 * through GameManager.GetLevelCompletion, collects every earned id and reports each at 100
 * percent, then reports a gold/silver point total. The Show methods open the platform UI or start
 * sign-in. Start has to run before PostAchievements, because the lookup tables stay null until
 * then.
 */
using System.Collections.Generic;
using GooglePlayGames;
using UnityEngine.SocialPlatforms;

using UnityEngine;

public class Achievements : MonoBehaviour {
    private const string levels_complete_10 = "ACHIEVEMENT_ID_LEVELS_COMPLETE_10";
    private const string levels_complete_25 = "ACHIEVEMENT_ID_LEVELS_COMPLETE_25";
    private const string levels_complete_50 = "ACHIEVEMENT_ID_LEVELS_COMPLETE_50";
    private const string levels_complete_100 = "ACHIEVEMENT_ID_LEVELS_COMPLETE_100";

    private const string pack_complete_1 = "ACHIEVEMENT_ID_PACK_COMPLETE_1";
    private const string pack_complete_2 = "ACHIEVEMENT_ID_PACK_COMPLETE_2";
    private const string pack_complete_3 = "ACHIEVEMENT_ID_PACK_COMPLETE_3";
    private const string pack_complete_4 = "ACHIEVEMENT_ID_PACK_COMPLETE_4";

    private const string pack_gold_1 = "ACHIEVEMENT_ID_PACK_GOLD_1";
    private const string pack_gold_2 = "ACHIEVEMENT_ID_PACK_GOLD_2";
    private const string pack_gold_3 = "ACHIEVEMENT_ID_PACK_GOLD_3";
    private const string pack_gold_4 = "ACHIEVEMENT_ID_PACK_GOLD_4";

    private const string leaderboardId = "LEADERBOARD_ID";

    public static Achievements Instance { get; private set; }

    /// <summary>
    /// Lookup tables filled in Start; packs beyond the first four have no entry, and the
    /// TryGetValue calls below simply skip them.
    /// </summary>
    private Dictionary<string, string> packGoldForPackId;
    private Dictionary<string, string> packCompleteForPackId;
    private Dictionary<int, string> levelCompleteForCount;


    private void Awake() {
        // Makes sure theres only one instance of this object in the app at any given time
        if (Instance == null) {
            Instance = this;
            // DontDestroyOnLoad keeps the first instance alive across scene loads, so Instance
            // stays valid after scene changes.
            DontDestroyOnLoad(this.gameObject);
        } else if (Instance != this) {
            Destroy(this.gameObject);
        }
    }

    void Start() {
        // set up dictionaries

        List<string> packIds = GameManager.Instance.GetPackIds();

        // Needs at least four pack ids, or packIds[3] throws; a repeated id among the first four
        // makes Add throw ArgumentException.
        packCompleteForPackId = new Dictionary<string, string>();
        packCompleteForPackId.Add(packIds[0], pack_complete_1);
        packCompleteForPackId.Add(packIds[1], pack_complete_2);
        packCompleteForPackId.Add(packIds[2], pack_complete_3);
        packCompleteForPackId.Add(packIds[3], pack_complete_4);

        packGoldForPackId = new Dictionary<string, string>();
        packGoldForPackId.Add(packIds[0], pack_gold_1);
        packGoldForPackId.Add(packIds[1], pack_gold_2);
        packGoldForPackId.Add(packIds[2], pack_gold_3);
        packGoldForPackId.Add(packIds[3], pack_gold_4);

        levelCompleteForCount = new Dictionary<int, string>();
        // Keys are thresholds compared with >= in PostAchievements, so several of these can be
        // earned together.
        levelCompleteForCount.Add(10, levels_complete_10);
        levelCompleteForCount.Add(25, levels_complete_25);
        levelCompleteForCount.Add(50, levels_complete_50);
        levelCompleteForCount.Add(100, levels_complete_100);
    }

    public void ShowAchievements() {
        // Acts only on Android and iOS players and does nothing elsewhere; when the user is not
        // signed in it starts sign-in, and the UI is not opened on that call.
        if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer) {
            if (Social.localUser.authenticated) {
                Social.ShowAchievementsUI();
            } else {
                SignIn.Instance.AuthenticateByForce();
            }

        }
    }

    public void ShowLeaderboard() {
        if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer) {
            if (Social.localUser.authenticated) {
                PlayGamesPlatform.Instance.ShowLeaderboardUI(leaderboardId);
            } else {
                SignIn.Instance.AuthenticateByForce();
            }
        }
    }

    public void PostSocialScores() {

        PostAchievements();
        PostHighscore();
    }


    public void PostHighscore() {

        // The editor passes this check even without sign-in, so there the score is still computed
        // and handed to Social.ReportScore.
        if (Social.localUser.authenticated || Application.isEditor) {
            int score = 0;
            List<string> packIds = GameManager.Instance.GetPackIds();

            foreach (string packId in packIds) {
                // Assumes 32 levels per pack, as the helpers below do; gold adds 2, silver adds 1
                // and any other result adds nothing, so two all-gold packs score 2*32*2 = 128.
                for (int i = 0; i < 32; i++) {
                    LevelCompletion lc = GameManager.Instance.GetLevelCompletion(packId, i);

                    if (lc == LevelCompletion.Gold) {
                        score += 2;
                    } else if (lc == LevelCompletion.Silver) {
                        score += 1;
                    }
                }
            }

            // The callback ignores the success flag, so a failed report goes unnoticed and is not
            // retried.
            Social.ReportScore(score, leaderboardId, (bool success) => {
            });
        }
    }


    public void PostAchievements() {

        if (Social.localUser.authenticated || Application.isEditor) {
            List<string> ids = new List<string>();
            List<string> packIds = GameManager.Instance.GetPackIds();

            foreach (string packId in packIds) {
                // first the gold ones
                if (HasAllGoldInPack(packId)) {
                    string packGoldId;
                    if (packGoldForPackId.TryGetValue(packId, out packGoldId)) {
                        ids.Add(packGoldId);
                    }


                    string packCompleteId;
                    if (packCompleteForPackId.TryGetValue(packId, out packCompleteId)) {
                        ids.Add(packCompleteId);
                    }
                    // we can continue here because both
                    // the complete and the gold are unlocked
                    continue;
                }

                if (HasCompletedPack(packId)) {
                    string packCompleteId;
                    if (packCompleteForPackId.TryGetValue(packId, out packCompleteId)) {
                        ids.Add(packCompleteId);
                    }
                }
            }

            // if there are 10, 25, 50 or 100 levels complete
            int completed = GetCompletedLevels();
            // Example: with 30 gold or silver levels, the 10 and 25 ids are added but not the 50
            // or 100 ones.
            foreach (KeyValuePair<int, string> keyValue in levelCompleteForCount) {
                if (completed >= keyValue.Key) {
                    ids.Add(keyValue.Value);
                }
            }

            // In the editor without sign-in the list is built but nothing is reported; already
            // earned ids are reported again on each call.
            if (Social.localUser.authenticated) {
                foreach (string id in ids) {
                    Social.ReportProgress(id, 100, (bool success) => {
                    });
                }
            }
        }

    }

    /// <summary>
    /// Checks indexes 0 to 31 and stops at the first level that is not gold.
    /// </summary>
    private bool HasAllGoldInPack(string packId) {
        bool hasAllGold = true;

        for (int i = 0; i < 32; i++) {
            if (GameManager.Instance.GetLevelCompletion(packId, i) != LevelCompletion.Gold) {
                hasAllGold = false;
                break;
            }
        }
        return hasAllGold;
    }

    /// <summary>
    /// Skipped counts toward finishing a pack here, unlike in GetCompletedLevels, which counts only
    /// gold and silver.
    /// </summary>
    private bool HasCompletedPack(string packId) {
        bool hasCompleted = true;

        for (int i = 0; i < 32; i++) {
            LevelCompletion lc = GameManager.Instance.GetLevelCompletion(packId, i);
            if (lc != LevelCompletion.Gold && lc != LevelCompletion.Silver && lc != LevelCompletion.Skipped) {
                hasCompleted = false;
                break;
            }
        }
        return hasCompleted;
    }

    /// <summary>
    /// Counts gold or silver levels across all packs; skipped levels are excluded, so skipping can
    /// finish a pack without raising this total.
    /// </summary>
    private int GetCompletedLevels() {
        int completed = 0;

        List<string> packIds = GameManager.Instance.GetPackIds();

        foreach (string packId in packIds) {
            for (int i = 0; i < 32; i++) {
                LevelCompletion lc = GameManager.Instance.GetLevelCompletion(packId, i);
                if (lc == LevelCompletion.Gold || lc == LevelCompletion.Silver) {
                    completed++;
                }
            }
        }

        return completed;
    }
}
