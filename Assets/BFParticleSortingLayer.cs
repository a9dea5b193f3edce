/*
 * Copies the inspector's sorting layer name and order to this object's particle renderer once, at
 * Start.
 */
using UnityEngine;

public class BFParticleSortingLayer : MonoBehaviour {
	public string sortingLayerName;
	
	public int sortingOrder;
	
	// Use this for initialization
	void Start () {
		ParticleSystem particles = GetComponent<ParticleSystem>();
		particles.renderer.sortingLayerName = sortingLayerName;
		particles.renderer.sortingOrder = sortingOrder;
		
	}
}
