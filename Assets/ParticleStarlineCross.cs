using UnityEngine;

/// <summary>
/// The star lines of a line power-up: plays every particle system on this object and below it.
/// </summary>
public class ParticleStarlineCross : MonoBehaviour {
	public void Play() {
		foreach (ParticleSystem particles in GetComponentsInChildren<ParticleSystem>()) {
			particles.Play();
		}
	}
}
