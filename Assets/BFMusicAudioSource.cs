/*
 * Sets this object's audio volume to 1 or 0 from the player's music flag, on enable and on each
 * change.
 */
using UnityEngine;

public class BFMusicAudioSource : MonoBehaviour
{
	void OnEnable()
	{
		onMusicChanged( );
		BFPlayer.Instance.onMusicChanged += onMusicChanged;
	}
	
	void OnDisable()
	{
		BFPlayer.Instance.onMusicChanged -= onMusicChanged;
	}
	
	void onMusicChanged( )
	{
		audio.volume = ( ( BFPlayer.Instance.musicEnabled ) ? 1f : 0f );
	}
}
