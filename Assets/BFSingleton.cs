/*
 * Lazily creates one T through Activator on first access to Instance. HasInstance reports whether
 * that has happened without creating it.
 */
using UnityEngine;

public abstract class BFSingleton< T > : Object where T: new()
{
    private static T _SharedInstance;

    public static bool HasInstance {
        get {
            return ( _SharedInstance != null );
        }
    }

    public static T Instance
	{
	    get
	    {
	        if( _SharedInstance == null )
	        {
	            _SharedInstance = System.Activator.CreateInstance< T >( );
	        }
	        
	        return _SharedInstance;
	    }
	}

    protected BFSingleton( ) {}
}
