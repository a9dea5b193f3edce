/*
 * Gives a UTC clock that returns real time unless SetDateTime has pinned it; ResetDateTime, or
 * pinning DateTime.MinValue, restores the real clock.
 */
using UnityEngine;
using System;

namespace UnityGardeFen
{
	internal class SFDateTime
	{
		static private DateTime _now = DateTime.MinValue;
	    static public DateTime UtcNow
		{
			get
			{
	        	if(_now == DateTime.MinValue)
				{
					return DateTime.UtcNow;
				}
	        	return _now;
	    	}
		}


	    static internal void SetDateTime(DateTime newUtcNow)
		{
			_now = newUtcNow;
		}
    
	    static internal void ResetDateTime()
		{
			_now = DateTime.MinValue;
		}
	}
}
