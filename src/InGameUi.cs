/*
 * Finds the in-game HUD objects by name once in Awake, then switches between two layouts. The
 * first-time layout shows only the roll button, mute and score. The standard layout asks
 * GameManager for the no-ads flag to choose between the two skip buttons. It also opens the plug
 * panel with a close callback and reports whether that panel is showing.
 */
using UnityEngine;

public class InGameUi : MonoBehaviour {

	Score score;

	GameObject duckRollBtn;
	GameObject menuBtn;
	GameObject restartBtn;
	GameObject rewindBtn;
	GameObject skipBtn;
	GameObject skipFreeBtn;
	GameObject muteBtn;
	GameObject webPlugPanel;

	void Awake()
	{
		duckRollBtn = GameObject.Find ("DuckRollBtn");
		menuBtn = GameObject.Find ("MenuBtn");
		restartBtn = GameObject.Find ("RestartBtn");
		skipBtn = GameObject.Find ("NextBtn");
		skipFreeBtn = GameObject.Find ("NextBtnFree");
		rewindBtn = GameObject.Find ("RewindBtn");
		muteBtn = GameObject.Find ("Mute");
		// Assumes an object named "Score" with a Score component exists when Awake runs.
		score = GameObject.Find ("Score").GetComponent<Score>();
		webPlugPanel = GameObject.Find ("PlugPanel");
		// GameObject.Find only returns active objects, so the panel has to be active when the
		// scene loads. It is hidden only after the lookup so the reference stays usable.
		webPlugPanel.SetActive (false);
	}

	public void showFirstLevelFirstTimeUi()
	{
		duckRollBtn.SetActive (true);
		menuBtn.SetActive (false);
		restartBtn.SetActive (false);
		skipBtn.SetActive (false);
		skipFreeBtn.SetActive (false);
		rewindBtn.SetActive (false);
		muteBtn.SetActive (true);
		score.gameObject.SetActive (true);
	}

	/// <summary>
	/// With no-ads bought, the free skip button replaces the normal one; mute is hidden in this
	/// layout.
	/// </summary>
	public void showStdUi()
	{
		duckRollBtn.SetActive (false);
		menuBtn.SetActive (true);
		restartBtn.SetActive (true);
		rewindBtn.SetActive (true);
		muteBtn.SetActive (false);
		score.gameObject.SetActive (true);
		bool noAds = GameManager.Instance.GetNoAds ();
		skipBtn.SetActive (!noAds);
		skipFreeBtn.SetActive (noAds);
	}

	public void ShowPlugPanel(PlugCallback callback)
	{
		webPlugPanel.SetActive (true);
		webPlugPanel.GetComponent<PlugPanel>().SetCloseCallback(callback);
	}

	public bool ShowsPlugPanel()
	{
		// activeInHierarchy is false if the panel or any of its parents is inactive.
		return webPlugPanel.activeInHierarchy;
	}
}
