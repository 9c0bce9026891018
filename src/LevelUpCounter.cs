/*
 * Counts level-ups in memory in one instance that survives scene loads; the count starts at 0 and
 * is never saved.
 */
using UnityEngine;

public class LevelUpCounter : MonoBehaviour {

	public int LevelUpCount { get; set; }

	public static LevelUpCounter Instance { get; private set; }

	void Awake()
	{
		if (LevelUpCounter.Instance == null) {
			LevelUpCounter.Instance = this;
			LevelUpCount = 0;
            DontDestroyOnLoad(gameObject);
        } else if (LevelUpCounter.Instance != this) {
            Destroy (gameObject);
        }
	}

	/// <summary>
	/// Increments the count and returns the new total, so the first call returns 1.
	/// </summary>
	public int AddLevelUp()
	{
		LevelUpCount++;
		return LevelUpCount;
	}
}
