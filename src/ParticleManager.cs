using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pools particles: dead ones go to a stack and are reused before new ones are allocated.
/// </summary>
public class ParticleManager
{
	const int MAX_PARTICLES = 30000;
	public List<Particle> particles = new List<Particle>();
	public Stack<Particle> inActiveParticles = new Stack<Particle>();
	List<Particle> removeParticle = new List<Particle>();

	public ParticleManager()
	{
	}

	public void UpdateParticles( float dt )
	{
		// Dead particles are only collected here, because removing from a List during foreach
		// throws.
		foreach ( var p in particles )
		{
			p.Update( dt );
			if ( p.ttl <= 0 )
			{
				removeParticle.Add( p );
			}
		}
		foreach ( var p in removeParticle )
		{
			// recycle
			inActiveParticles.Push( p );
			// List.Remove is a linear search, so removal costs grow with the live count.
			particles.Remove( p );
		}
		removeParticle.Clear();
	}

	public void Init()
	{
		// Replaces both collections, dropping every live and pooled particle.
		this.particles = new List<Particle>();
		this.inActiveParticles = new Stack<Particle>();
	}

	// typ:
	// 0 single, 1 full circle
	// 3 burst left&right
	// 4 burst x
	// 8 burst x8
	public Particle CreateParticle( int typ, Vector2 pos, float ttl, Color clr, float radius = 0f, int rotation = 0 )
	{
		// The cap counts live particles; a new one is only allocated when the pool is empty, so
		// live and pooled together never pass it either.
		if ( this.particles.Count >= MAX_PARTICLES )
		{
			// drop particle
			return null;
		}

		Particle p = null;
		if ( this.inActiveParticles.Count > 0 )
		{
			p = this.inActiveParticles.Pop();
		}
		if ( p == null )
		{
			p = new Particle();
		}

		p.pos = pos;
		p.ttl = ttl;
		p.clr = clr;
		p.interpolatePosition = 0;
		p.interpolateColor = 0;
		p.interpolateRadius = 0;
		p.delay = 0;
		p.shape = Particle.ParticleShape.Pixel;
		p.radius = radius;
		p.length = 0;

		int degrees = 0;
		float speed = 0;
		var r = FastRandom.Instance;
		switch ( typ )
		{
			case 0: // single particle up
				{
				}
				break;

			case 1: // full particle circle
				{
					// Next's upper bound is exclusive, so only 0..358 degrees come out.
					degrees = r.Next( 0, 359 );
					speed = r.Next( 30, 100 );
				}
				break;
			case 3:	// burst left&right
				{
					// Gives 0 or 180 degrees, offset by rotation.
					degrees = ( r.Next( 0, 2 ) * 180 ) + rotation;
					speed = r.Next( 30, 100 );
				}
				break;

			case 4:	// burst x
				{
					// Gives 0, 90, 180 or 270 degrees.
					degrees = ( r.Next( 0, 4 ) * 90 ) + rotation;
					speed = r.Next( 30, 100 );
				}
				break;

			case 8: // burst x8 
				{
					// Gives 0..315 in 45-degree steps.
					degrees = r.Next( 0, 8 ) * 45 + rotation;
					speed = r.Next( 30, 100 );
				}
				break;
		}

		// Degrees to radians; 90 gives about 1.5708.
		float dr = degrees * Mathf.Deg2Rad;
		Vector3 di = new Vector3( Mathf.Cos( dr ), Mathf.Sin( dr ), 0 );
		// Speed 30..99 becomes 1.5..4.95 units per second; type 0 keeps speed 0 and stays put.
		p.dir = di.normalized * speed * 0.05f;

		this.particles.Add( p );

		return p;
	}

	/// <summary>
	/// CreateFireworks
	/// </summary>
	/// <param name="type">particle type as in CreateParticle: 1=full circle, 3=burst left/right, 4=burst x, 8=burst x8</param>
	public void CreateFireworks( int type, Vector3 pos, int count = 64, float length = 0 )
	{
		for ( int i = 0; i < count; i++ )
		{
			// Each particle lives 2 seconds and fades from yellow to transparent.
			Particle p = CreateParticle( type, pos, 2, Color.yellow );
			// break from creation if known impossible
			if ( p == null )
			{
				// A null means the cap is reached, and later calls would fail the same way.
				break;
			}
			p.length = length;
			p.InterpolateColor( new Color( 0, 0, 0, 0 ) );
		}
	}

}
