// Stand-in for GAF's movie clip player (GAFMovieClip, GAFWrapMode): keeps the sequence, the wrap mode and whether it plays, draws nothing (not GAF itself).
using System;
using UnityEngine;

public enum GAFWrapMode { Once, Loop }

/// <summary>
/// Clips carry no frames here: a looping sequence plays until another is set, and a sequence
/// played once stops after OnceLength seconds of game time and raises on_stop_play.
/// </summary>
public class GAFMovieClip : MonoBehaviour {
	public const float OnceLength = 1f;

	public event Action<GAFMovieClip> on_stop_play;

	public string sequence { get; private set; }
	public GAFWrapMode wrapMode { get; private set; }
	public bool isPlaying { get; private set; }

	float playedTime;

	public void setSequence(string name, bool autoPlay) {
		sequence = name;
		playedTime = 0f;
		isPlaying = autoPlay;
	}

	public void setAnimationWrapMode(GAFWrapMode mode) {
		wrapMode = mode;
	}

	/// <summary>
	/// A stopped sequence starts again from its beginning; a playing one goes on.
	/// </summary>
	public void play() {
		if (!isPlaying) playedTime = 0f;
		isPlaying = true;
	}

	void Update() {
		if (!isPlaying || wrapMode != GAFWrapMode.Once) return;
		playedTime += Time.deltaTime;
		if (playedTime >= OnceLength) {
			isPlaying = false;
			if (on_stop_play != null) on_stop_play(this);
		}
	}
}
