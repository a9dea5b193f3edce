/*
 * On start, resizes the camera viewport to a centred 800 by 1200 (2:3) area, adding bars at the
 * top and bottom or at the sides.
 */
using UnityEngine;

public class BFCamera : MonoBehaviour {
	void Start () {
		float desiredRatio = 800f / 1200f;
		float currentRatio = (float)Screen.width/(float)Screen.height;
		
		// For example, a 1080x1920 screen gives 0.5625 / 0.6667 ≈ 0.84, which is below 1. The
		// viewport height then becomes 0.84, with y at about 0.08.
		float ratioFactor = currentRatio / desiredRatio;
		
		Camera camera = GetComponent<Camera>();
		if(ratioFactor < 1) {
			
			Rect rect = camera.rect;
	
			rect.width = 1f;
			rect.height = ratioFactor;
			rect.x = 0;
			rect.y = (1 - ratioFactor)/2;
			
			camera.rect = rect;
			
		} else {
			float factorInv = 1/ratioFactor;
			
			Rect rect = camera.rect;
	
			rect.width = factorInv;
			rect.height = 1;
			rect.x = (1 - factorInv)/2;
			rect.y = 0;
			
			camera.rect = rect;
			
		}
	}
}
