/*
 * Keeps one Sounds object across scene loads and plays effect clips and music through two separate
 * sources. A clip ordered during a frame is held in a set and played once by the next Update. Mute
 * is read from GameManager at start and written back when toggled, and it always applies to both
 * sources at once. The music fade is a DOTween on the music volume that PlayMusic kills before it
 * restores full volume.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// This is a singleton kept across scenes that plays the effects and the music. A clip ordered with
/// orderFx plays once in the next frame, however often it was ordered.
/// </summary>
public class Sounds : MonoBehaviour
{
	public AudioSource fxSource;
	public AudioSource musicSource;

	public AudioClip openPack;
	public AudioClip breakableBreak;
	public AudioClip slide;
	public AudioClip duckPushed;
	public AudioClip land;
	public AudioClip toggleLand;
	public AudioClip explosion;
	public AudioClip doorOpen;
	public AudioClip elevatorUp;
	public AudioClip breakableMelt;
	public AudioClip lavaDrown;
	public AudioClip teleport;
	public AudioClip telefrag;
	public AudioClip olmecDies;
	public AudioClip olmecDoorDies;
	public AudioClip levelComplete;
	public AudioClip levelCompleteGold;
	public AudioClip reset;
	public AudioClip duckLand;
	public AudioClip roll;
	public AudioClip rewind;
	public AudioClip menuMusic;
	public AudioClip gameMusic;

	/// <summary>
	/// A set, so a clip ordered several times before Update still plays only once.
	/// </summary>
	private HashSet<AudioClip> ordered = new HashSet<AudioClip>();
	/// <summary>
	/// Killing this before new music starts keeps an unfinished fade from lowering the new track.
	/// </summary>
	private Tween fade;

	public static Sounds Instance { get; private set; }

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
		// The saved mute setting is applied as soon as the sources exist.
		Apply(GameManager.Instance.GetMute());
	}

	void Update()
	{
		foreach (AudioClip clip in ordered) {
			playFx(clip);
		}
		ordered.Clear();
	}

	public void playFx(AudioClip clip)
	{
		fxSource.PlayOneShot(clip);
	}

	public void orderFx(AudioClip clip)
	{
		ordered.Add(clip);
	}

	public void PlayRoll()
	{
		playFx(roll);
	}

	public void PlayRewind()
	{
		playFx(rewind);
	}

	public void playMenuMusic()
	{
		PlayMusic(menuMusic);
	}

	public void playGameMusic()
	{
		PlayMusic(gameMusic);
	}

	public void FadeMusic()
	{
		fade = DOTween.To(() => musicSource.volume, x => musicSource.volume = x, 0f, 0.5f);
	}

	public void Mute()
	{
		Apply(true);
	}

	public void UnMute()
	{
		Apply(false);
	}

	public void toggleSound()
	{
		// Flips the stored setting rather than the sources' current state.
		bool mute = !GameManager.Instance.GetMute();
		GameManager.Instance.SaveMute(mute);
		Apply(mute);
	}

	private void Apply(bool mute)
	{
		fxSource.mute = mute;
		musicSource.mute = mute;
	}

	private void PlayMusic(AudioClip clip)
	{
		if (fade != null) {
			fade.Kill();
		}
		musicSource.volume = 1f;
		// The same clip keeps playing without a restart, though its volume is still set back to 1.
		if (musicSource.clip != clip) {
			musicSource.clip = clip;
			musicSource.Play();
		}
	}
}
