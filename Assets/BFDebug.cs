/*
 * Debug helpers around Unity's logger. Assert and Log carry [Conditional("DEBUG")], so the
 * compiler drops those calls, arguments included, from builds without DEBUG, while Trace always
 * runs.
 */
using UnityEngine;

using System.Diagnostics;


public class BFDebug 
{
	[Conditional("DEBUG")]
	public static void Assert( object o ) 
	{
	}
	
	[Conditional("DEBUG")]
	public static void Assert( bool condition )
	{
		// A failed check logs, pauses the editor, then throws, so execution stops at the caller.
		if ( ! condition )
		{
			UnityEngine.Debug.LogError( "******** ASSERTION Failed! >>>>>>>>> " );
			UnityEngine.Debug.Break( );
			throw new System.Exception( );
		}
	}
	
	public static void Trace( )
	{
		System.Diagnostics.StackTrace stackTrace = new System.Diagnostics.StackTrace( ); 
		
		UnityEngine.Debug.Log( "Stack trace >>>>> \n" + stackTrace );
		
	    foreach(var frame in stackTrace.GetFrames())
	    {
			UnityEngine.Debug.Log( "\n " + frame );
	    }
		
		UnityEngine.Debug.Log( "Stack trace end <<<<< " );
	}
	
	[Conditional("DEBUG")]
	public static void Log( object s )
	{
		UnityEngine.Debug.Log( s ); 
	}
	
	public static void NotUsed( object theObject )
	{
	}
}
