using DG.Tweening;
using UnityEngine;

public delegate void TransitionCallback();

/// <summary>
/// This is a singleton kept across scenes. It plays the wipe that opens or closes a scene around a
/// position and calls back when the wipe ends, and it places the gold effect.
/// </summary>
public class Transition : MonoBehaviour
{
	public Transform wipe;
	public Transform goldEffect;
	public float duration = 0.5f;

	public static Transition Instance { get; private set; }

	void Awake()
	{
		if (Instance == null) {
			Instance = this;
			DontDestroyOnLoad(gameObject);
		} else if (Instance != this) {
			Destroy(gameObject);
		}
	}

	public void PlayTransitionIn(Vector3 position, TransitionCallback callback)
	{
		Play(position, 0f, 1f, callback);
	}

	public void PlayTransitionOut(Vector3 position, TransitionCallback callback)
	{
		Play(position, 1f, 0f, callback);
	}

	public void PlayGoldEffect(Vector3 position)
	{
		goldEffect.position = position;
	}

	private void Play(Vector3 position, float from, float to, TransitionCallback callback)
	{
		wipe.position = position;
		wipe.localScale = Vector3.one * from;
		DOTween.To(() => wipe.localScale.x, x => wipe.localScale = Vector3.one * x, to, duration).OnComplete(() => callback());
	}
}
