/*
 * Sets this object's audio volume to 1 or 0 from the player's sound-effects flag, on enable and on
 * each change.
 */
using UnityEngine;

public class BFSFXAudioSource : MonoBehaviour
{

	void OnEnable()
	{
		onSoundChanged( );
		BFPlayer.Instance.onSoundChanged += onSoundChanged;
	}
	
	void OnDisable()
	{
		BFPlayer.Instance.onSoundChanged -= onSoundChanged;
	}
	
	void onSoundChanged( )
	{
		audio.volume = ( ( BFPlayer.Instance.soundsEnabled ) ? 1f : 0f );
	}
}
