/*
 * Models one animated particle. Update moves it along dir scaled by delta, then measures how much
 * of its lifetime has passed. It uses that share to blend position, radius or colour from a start
 * value to an end value, but only where that interpolation is switched on. Each Interpolate method
 * sets ottl to 0 so that the blend restarts from the current ttl.
 */
using UnityEngine;

public class Particle
{
	public float length = 0;
	public float radius = 0;
	public float radiusFrom = 0;
	public float radiusTo = 0;
	public float interpolatePosition = 0;
	public float interpolateColor = 0;
	public float interpolateRadius = 0;
	public float delay = 0;
	public enum ParticleShape
	{
		Pixel,
		Circle,
		Line
	}

	public ParticleShape shape = ParticleShape.Pixel;

	public Vector2 pos = Vector2.zero;					// position of particle
	public Vector2 dir = Vector2.zero;					// direction of particle per deltatime.
	public float ttl = 0f;								// time to live
	/// <summary>
	/// Holds the lifetime captured on the first live Update. A value of 0 means not yet captured,
	/// so resetting it to 0 restarts progress from the current ttl.
	/// </summary>
	public float ottl = 0;

	public Vector2 posFrom = Vector2.zero;				// from
	public Vector2 posTo = Vector2.zero;				// to

	public Color clr = Color.yellow;
	public Color clrFrom = Color.black;
	public Color clrTo = Color.yellow;

	public Particle()
	{
	}

	public void Update( float delta )
	{
		if ( this.delay > 0 )
		{
			this.delay -= delta;
			return;
		}
		this.pos += ( this.dir * delta );

		if ( this.ottl == 0 ) this.ottl = ttl;
		this.ttl -= delta;
		// Progress over the lifetime: with ottl 2 and ttl 1 it is 0.5.
		float amount = ( ottl - ttl ) / ottl;

		if ( interpolatePosition != 0 )
		{
			// A zero posFrom counts as unset and is replaced by the current position. The same
			// rule applies below to a radius of 0 and a black colour.
			if ( this.posFrom == Vector2.zero ) this.posFrom = this.pos;
			this.pos = Vector2.Lerp( posFrom, posTo, amount );
		}

		if ( interpolateRadius != 0 )
		{
			if ( this.radiusFrom == 0 ) this.radiusFrom = this.radius;
			this.radius = Mathf.Lerp( radiusFrom, radiusTo, amount );
		}

		if ( interpolateColor != 0 )
		{
			if ( this.clrFrom == Color.black ) this.clrFrom = this.clr;
			this.clr = Color.Lerp( clrFrom, clrTo, amount );
		}

		if ( radius > 0 ) { shape = ParticleShape.Circle; }
		// Sets posTo to the tail point behind the head along dir. For example, dir (2,0) and
		// length 0.5 give posTo = pos - (0.5,0).
		if ( length > 0 ) { shape = ParticleShape.Line; this.posTo = this.pos - this.dir.normalized * length; }
	}

	public void InterpolatePosition( Vector2 pos )
	{
		this.ottl = 0;
		this.posFrom = this.pos;
		this.posTo = pos;
		this.interpolatePosition = 1;
	}

	public void InterpolateRadius( float r )
	{
		this.ottl = 0;
		this.radiusFrom = this.radius;
		this.radiusTo = r;
		this.interpolateRadius = 1;
	}

	public void InterpolateColor( Color clr )
	{
		this.ottl = 0;
		this.clrFrom = this.clr;
		this.clrTo = clr;
		this.interpolateColor = 1;
	}
}
