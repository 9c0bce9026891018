using UnityEngine;

public enum GooglePlayLoginStatus
{
	NeverTried,
	LoggedIn,
	Failed
}

/// <summary>
/// This is a singleton kept across scenes that signs in to the game service. At start it tries
/// unless the last try failed; each outcome is saved.
/// </summary>
public class SignIn : MonoBehaviour
{
	public static SignIn Instance { get; private set; }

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
		if (GameManager.Instance.GetGooglePlayLoginStatus() != GooglePlayLoginStatus.Failed) {
			AuthenticateByForce();
		}
	}

	public void AuthenticateByForce()
	{
		Social.localUser.Authenticate(success => {
			GameManager.Instance.SaveGooglePlayLoginStatus(success ? GooglePlayLoginStatus.LoggedIn : GooglePlayLoginStatus.Failed);
		});
	}
}
