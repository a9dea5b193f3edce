/*
 * Extension helpers that read a member name from a lambda and call delegates only when they have
 * subscribers. The receiver object is never read; it only gives the call extension syntax.
 */
using System;
using System.Linq.Expressions;

namespace BFObjectExtensions
{
	public static class ObjectExtiensions
	{
		/// <summary>
		/// Works only when the lambda body is a member access, e.g. () =&gt; player.coins gives
		/// "coins"; any other body fails the cast with InvalidCastException.
		/// </summary>
		public static string GetPropertyName<T>( Expression<Func<T>> propertyExpression )
	    {
	        return ((MemberExpression) propertyExpression.Body).Member.Name;
	    }
		
		public static string GetPropertyName<T>( this object o, Expression<Func<T>> propertyExpression )
	    {
	        return ((MemberExpression) propertyExpression.Body).Member.Name;
	    }
		
		/// <summary>
		/// Changed and Notify behave the same: a null delegate, meaning no subscribers, is skipped
		/// silently.
		/// </summary>
		public static void Changed( this object o, Action a )
		{
			if ( a != null )
			{
				a( );
			}
		}
		
		public static void Notify( this object o, Action a )
		{
			if ( a != null )
			{
				a( );
			}
		}
		
		public static void Notify<T>( this object o, Action<T> a, T param )
		{
			if ( a != null )
			{
				a( param );
			}
		}
	
		public static void Notify<T, T1>( this object o, Action<T,T1> a, T param, T1 param1 )
		{
			if ( a != null )
			{
				a( param, param1 );
			}
		}

		public static void Notify<T, T1, T2>( this object o, Action<T,T1,T2> a, T param, T1 param1, T2 param2 )
		{
			if ( a != null )
			{
				a( param, param1, param2 );
			}
		}

		public static void Raise( this EventHandler handler, object sender, EventArgs e )
		{
			if ( handler != null )
			{
				handler( sender, e );
			}	
		}

		public static void Raise<TEventArgs>( this EventHandler<TEventArgs> handler, object sender, TEventArgs e )  
			where TEventArgs : EventArgs
		{
			if ( handler != null )
			{
				handler( sender, e );
			}
		}
	}
}
