using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Music on one looping source, sound effects as one-shots on another. Clips are loaded from
/// Resources by prefix + name and kept. The mute flags live in PlayerPrefs "music" and "sfx",
/// where 1 means on.
/// </summary>
public class NBSoundManager
{
	private static string _prefix = string.Empty;
	private static AudioSource _musicSource;
	private static AudioSource _sfxSource;
	private static Dictionary<string, AudioClip> _clips = new Dictionary<string, AudioClip>();

	public static void SetResourcePrefix(string prefix)
	{
		_prefix = prefix;
	}

	public static void Init()
	{
		GameObject go = new GameObject("NBSoundManager");
		_musicSource = go.AddComponent<AudioSource>();
		_musicSource.loop = true;
		_sfxSource = go.AddComponent<AudioSource>();
	}

	public static bool isMusicMuted
	{
		get { return PlayerPrefs.GetInt("music", 1) != 1; }
		set {
			PlayerPrefs.SetInt("music", value ? 0 : 1);
			if (value) {
				_musicSource.Stop();
			}
		}
	}

	public static bool isSFXMuted
	{
		get { return PlayerPrefs.GetInt("sfx", 1) != 1; }
		set {
			PlayerPrefs.SetInt("sfx", value ? 0 : 1);
			if (value) {
				_sfxSource.Stop();
			}
		}
	}

	private static AudioClip GetClip(string name)
	{
		if (!_clips.ContainsKey(name)) {
			_clips[name] = (AudioClip)Resources.Load(_prefix + name, typeof(AudioClip));
		}
		return _clips[name];
	}

	/// <summary>
	/// Starts a track from the beginning, replacing the one playing. Nothing plays while music is
	/// muted.
	/// </summary>
	public static void PlayMusic(string name, float volume = 1f)
	{
		if (isMusicMuted) {
			return;
		}
		_musicSource.Stop();
		_musicSource.clip = GetClip(name);
		_musicSource.volume = volume;
		_musicSource.Play();
	}

	public static bool IsPlayingMusic()
	{
		return _musicSource.isPlaying;
	}

	public static void PlaySound(string name, float volume = 1f)
	{
		if (isSFXMuted) {
			return;
		}
		_sfxSource.PlayOneShot(GetClip(name), volume);
	}

	/// <summary>
	/// Stops the sound effects; the music goes on.
	/// </summary>
	public static void StopSounds()
	{
		_sfxSource.Stop();
	}
}
