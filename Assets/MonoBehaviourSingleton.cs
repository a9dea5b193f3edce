/*
 * Base for one persistent component per type T. The first instance to wake, or the one Instance
 * finds earlier, survives scene loads, and later duplicates destroy their game object.
 */
using UnityEngine;

public abstract class MonoBehaviourSingleton< T > : MonoBehaviour where T: MonoBehaviour
{
    /// <summary>
    /// Runs from Awake only for the instance that claims the slot.
    /// </summary>
    protected abstract void SingletonAwakeDontOverrideAwake( ); 

    private static T _Instance;

    protected MonoBehaviourSingleton( )
    {
    }

    public static T Instance
    {
        get
        {
            if( _Instance == null )
            {
                _Instance = ( T ) FindObjectOfType( typeof( T ) );
				DontDestroyOnLoad( _Instance.gameObject );
            }
            return _Instance;
        }
    }

    void Awake( )
    {
		if( _Instance == null )
		{
			_Instance = this as T;
			DontDestroyOnLoad( gameObject );
			SingletonAwakeDontOverrideAwake( );
		}
        else if ( this != MonoBehaviourSingleton<T>.Instance )
        {
            Destroy( this.gameObject );
        }
    }
}
