// Stand-in for the HOTween tween library: tweens a named property of its target (by reflection)
// each frame from an updater object of its own, then calls OnComplete.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Holoville.HOTween.Core
{
}

namespace Holoville.HOTween
{
	public enum EaseType { EaseOutCubic, EaseInOutCubic, EaseOutElastic }

	public class TweenParms
	{
		internal List<KeyValuePair<string, object>> props = new List<KeyValuePair<string, object>>();
		internal EaseType? ease;
		internal float delay;
		internal Action onComplete;

		public TweenParms Prop( string propName, object endValue )
		{
			props.Add( new KeyValuePair<string, object>( propName, endValue ) );
			return this;
		}

		public TweenParms Ease( EaseType easeType ) { ease = easeType; return this; }

		public TweenParms Delay( float seconds ) { delay = seconds; return this; }

		public TweenParms OnComplete( Action callback ) { onComplete = callback; return this; }
	}

	public static class HOTween
	{
		private static TweenUpdater updater;

		private static List<Tween> tweens
		{
			get
			{
				if( !updater ) updater = new GameObject( "HOTween" ).AddComponent<TweenUpdater>();
				return updater.tweens;
			}
		}

		public static void To( object target, float duration, TweenParms parms )
		{
			tweens.Add( new Tween { target = target, duration = duration, parms = parms } );
		}

		public static void Kill( object target ) { tweens.RemoveAll( t => t.target == target ); }

		public static void Kill() { tweens.Clear(); }
	}

	internal class Tween
	{
		public object target;
		public float duration, elapsed;
		public TweenParms parms;
		public object[] from;

		// Returns true when the tween has ended.
		public bool Advance( float dt )
		{
			elapsed += dt;
			if( elapsed < parms.delay ) return false;
			if( from == null )
			{
				from = new object[parms.props.Count];
				for( int i = 0; i < from.Length; i++ ) from[i] = Property( i ).GetValue( target );
			}
			float t = duration <= 0f ? 1f : Math.Min( 1f, ( elapsed - parms.delay ) / duration );
			float e = Eased( parms.ease, t );
			for( int i = 0; i < from.Length; i++ ) Property( i ).SetValue( target, Lerp( from[i], parms.props[i].Value, e ) );
			return t >= 1f;
		}

		private PropertyInfo Property( int i )
		{
			// Only properties are found here, while HOTween also tweens fields; a field name gives
			// null and the tween fails on first use.
			return target.GetType().GetProperty( parms.props[i].Key );
		}

		// Without an ease: out quad.
		private static float Eased( EaseType? ease, float t )
		{
			switch( ease )
			{
				case EaseType.EaseOutCubic: return 1f - (float)Math.Pow( 1f - t, 3 );
				case EaseType.EaseInOutCubic: return t < 0.5f ? 4f * t * t * t : 1f - (float)Math.Pow( 2f - 2f * t, 3 ) / 2f;
				case EaseType.EaseOutElastic: return t >= 1f ? 1f : (float)( Math.Pow( 2, -10 * t ) * Math.Sin( ( t * 10 - 0.75 ) * 2 * Math.PI / 3 ) + 1 );
				default: return 1f - ( 1f - t ) * ( 1f - t );
			}
		}

		// Unclamped, so an elastic ease may overshoot.
		private static object Lerp( object a, object b, float t )
		{
			if( a is Vector3 ) return (Vector3)a + ( (Vector3)b - (Vector3)a ) * t;
			if( a is Quaternion )
			{
				Vector3 x = ( (Quaternion)a ).eulerAngles;
				return new Quaternion { eulerAngles = x + ( ( (Quaternion)b ).eulerAngles - x ) * t };
			}
			// Values other than Vector3 and Quaternion are taken as Color here, so a float
			// property fails in this cast, while HOTween tweens floats too.
			Color c = (Color)a, d = (Color)b;
			return new Color( c.r + ( d.r - c.r ) * t, c.g + ( d.g - c.g ) * t, c.b + ( d.b - c.b ) * t, c.a + ( d.a - c.a ) * t );
		}
	}

	internal class TweenUpdater : MonoBehaviour
	{
		internal List<Tween> tweens = new List<Tween>();

		void Update()
		{
			foreach( Tween t in tweens.ToArray() )
			{
				if( tweens.Contains( t ) && t.Advance( Time.deltaTime ) )
				{
					tweens.Remove( t );
					if( t.parms.onComplete != null ) t.parms.onComplete();
				}
			}
		}
	}
}
