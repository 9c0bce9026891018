using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// This is the behaviour of the first scene, kept across scenes beside the other singletons. Its
/// Start opens the scene that was open last, with the level last played.
/// </summary>
public class PreGame : MonoBehaviour
{
	public static PreGame Instance { get; private set; }

	void Awake()
	{
		if (Instance == null) {
			Instance = this;
			DontDestroyOnLoad(gameObject);
		} else if (Instance != this) {
			Destroy(gameObject);
		}
	}

	void Start()
	{
		LevelInfo lastLevel = GameManager.Instance.GetLastLevelPlayed();
		if (!string.IsNullOrEmpty(lastLevel.packId)) {
			SceneShare.packId = lastLevel.packId;
			SceneShare.level = lastLevel.levelNr;
		}
		string scene = GameManager.Instance.GetLastSceneOpened();
		SceneManager.LoadScene(string.IsNullOrEmpty(scene) ? "Menu" : scene);
	}
}
