/*
 * Draws the race onto a 150 by 225 texture shown through the Image as a sprite. Each fixed step
 * clears the texture, then draws stars, track, track objects, shared particles, per-car particles
 * and cars, and moves the camera after the car marked cameraFollow. All world drawing goes through
 * DrawPixel, DrawLine and DrawCircle, which multiply by vectorScale and add vectorOffset.
 * BeginAbsolute and EndAbsolute save and restore these two values around screen-space drawing.
 * Greyscale and tint flags on the shared TextureDraw are switched per car and restored before End.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Palette16 = TextureDraw.Palette16;
using System.Linq;

public class PixelDrawTrack : MonoBehaviour
{
	const int MINI_MAP_COUNT = 40;

	private TextureDraw pd;

	public Track track;
	List<RaceCar> raceCars = new List<RaceCar>();
	float offsetY;
	float yVelocity;
	/// <summary>
	/// Counts down in FixedUpdate. While it is above zero, drawing shows fewer stars, sleepers and
	/// border lines and caps particle life at 1.
	/// </summary>
	public float lowFPSTime = 0;

	private RaceCar followedCar;
	FastRandom _random = new FastRandom();
	public bool enableDraw = true;

	List<Vector3> stars = new List<Vector3>();
	PixelShapes pixelShapes = PixelShapes.Instance();

	float dampTime = 0.1215f;
	public TextureDraw TextureDraw { get { return pd; } }

	public bool lowFPS { get { return this.lowFPSTime > 0; } }

	Color[] starColors = new Color[]{
		Palette16.Instance.yellow,
		Palette16.Instance.white,
		Palette16.Instance.orange,
		Palette16.Instance.indigo,
		Palette16.Instance.red
		};

	Color[] railColors = new Color[]{
		Palette16.Instance.green,
		Palette16.Instance.red,
		Palette16.Instance.orange,
		Palette16.Instance.indigo
	};

	/// <summary>
	/// Read in pairs: entry 2k colours the track lines, and entries 2k and 2k+1 alternate for the
	/// cross lines. The 18 entries give 9 pairs.
	/// </summary>
	Color[] trackColors = new Color[]{
		Palette16.Instance.darkGray,
		Palette16.Instance.darkGray,
		Palette16.Instance.darkGray,
		Palette16.Instance.darkBlue,
		Palette16.Instance.darkBlue,
		Palette16.Instance.darkBlue,
		Palette16.Instance.darkBlue,
		Palette16.Instance.darkPurple,
		Palette16.Instance.darkPurple,
		Palette16.Instance.darkPurple,
		Palette16.Instance.darkGray,
		Palette16.Instance.darkPurple,
		Palette16.Instance.darkPurple,
		Palette16.Instance.darkGreen,
		Palette16.Instance.darkGreen,
		Palette16.Instance.darkGreen,
		Palette16.Instance.darkGreen,
		Palette16.Instance.darkBlue
	};

	// Use this for initialization
	void Start()
	{
		this.pd = new TextureDraw( 150, 225, true );
		this.pixelShapes.LoadShapes( "objects" );
		this.pixelShapes.LoadShapes( "ships" );

		Sprite sprite = Sprite.Create( this.pd.Texture, new Rect( 0, 0, pd.width, pd.height ), new Vector2( 0.5f, 0.5f ), 100.0f );
		Image img = GetComponent<Image>();
		if ( img )
		{
			img.sprite = sprite;
		}

		if ( track )
		{
			this.raceCars.AddRange( track.GetComponentsInChildren<RaceCar>() );
		}

		// Star positions are in screen pixels, because DrawBackground draws them between
		// BeginAbsolute and EndAbsolute.
		while ( this.stars.Count < 40 )
		{
			Vector3 s = new Vector3( _random.Next() % pd.width, _random.Next() % pd.height, 0 );
			this.stars.Add( s );
		}
	}

	void WalkTrack()
	{
		// editViewIndex is a percentage of the track. With 200 points and 50, idx is 100 and the
		// view centres on point 101. W and S move it 0.2 per step, wrapping within 0 to 100.
		int idx = (int)( track.TrackPoints.Count * track.editViewIndex / 100.0f );
		Vector3 vEnd = track.TrackPoints[( idx + 1 ) % track.TrackPoints.Count].point;
		this.SetCenter( vEnd );

		if ( Input.GetKey( KeyCode.W ) ) { track.editViewIndex = track.editViewIndex + 0.2f; }
		if ( Input.GetKey( KeyCode.S ) ) { track.editViewIndex = track.editViewIndex - 0.2f; }
		if ( track.editViewIndex > 100 ) { track.editViewIndex -= 100; }
		if ( track.editViewIndex < 0 ) { track.editViewIndex += 100; }
	}

	void FixedUpdate()
	{
		if ( !track ) return;
		pd.Begin();
		pd.Clear();
		// End is still called on this early exit, so each Begin is paired.
		if ( !track.IsTrackReady() || !enableDraw ) { pd.End(); return; }

		DrawBackground();

		DrawTrack();
		DrawObjects();

		if ( Application.platform == RuntimePlatform.OSXEditor && raceCars.Count == 0 )
		{
			this.WalkTrack();
		}

		// draw particles
		if ( Particles.Instance )
		{
			foreach ( var p in Particles.Instance.ParticleManager.particles )
			{
				DrawParticle( p );
			}
		}

		// Per-car greying applies only when the screen is not already greyscaled, as the menu
		// makes it. A car neither followed nor on an active segment is then drawn grey with a
		// black tint.
		bool grayPerCar = this.pd.grayscaled == false;
		bool screenGrayscaled = this.pd.grayscaled;
		bool screenTinted = this.pd.tinted;
		foreach ( var car in raceCars )
		{
			if ( grayPerCar )
			{
				this.pd.grayscaled = ( !car.cameraFollow && !car.trackPosition.segment.active );
				this.pd.tinted = this.pd.grayscaled;
				this.pd.tintColor = Color.black;
			}
			DrawRaceCarParticles( car );
		}

		// Uses the scale left from the previous step. With width 150 and scale 30, the camera
		// target may stray 150/30*0.25 = 1.25 world units on either side of the car.
		float visibleWidth = this.pd.width / this.vectorScale * 0.25f;

		foreach ( var car in raceCars )
		{
			if ( grayPerCar )
			{
				this.pd.grayscaled = ( !car.cameraFollow && !car.trackPosition.segment.active );
				this.pd.tinted = this.pd.grayscaled;
			}

			DrawRaceCar( car );

			if ( car.cameraFollow )
			{
				this.followedCar = car;

				// follow car
				Vector3 tpos = car.targetPositionCamera;
				float carYPos = 0;
				// The vertical target stays 0 unless the car vector points mostly upward. The
				// factor 0.15*deltaTime makes the drift slow.
				if ( car.CarVector.y > 0.8 )
				{
					carYPos = car.CarVector.y + 1.5f;
				}

				tpos.x = Mathf.Clamp( tpos.x, car.transform.position.x - visibleWidth, car.transform.position.x + visibleWidth );
				tpos.y = Mathf.Lerp( tpos.y, carYPos, 0.15f * Time.deltaTime );
				this.SetCenter( tpos );

				// adjust scale
				float f = Mathf.Clamp( car.currentSpeed() / 10f, 0, 1 );
				// Zooms out with speed. At rest the scale is 35, at speed 5 it is 29, and at 10 or
				// more it is 23. The factor 0.5*deltaTime eases toward that value.
				float finalScale = this.baseVectorScale - 12f * f;
				this.vectorScale = Mathf.Lerp( this.vectorScale, finalScale, 0.5f * Time.deltaTime );
			}
		}

		// Restores the flags saved before the car loops, so per-car greying does not carry over to
		// the next step.
		this.pd.grayscaled = screenGrayscaled;
		this.pd.tinted = screenTinted;
		pd.End();

		if ( lowFPSTime > 0 )
		{
			lowFPSTime -= Time.deltaTime;
		}
	}

	public void DrawBackground()
	{
		this.BeginAbsolute();

		Vector3 speed = Vector3.zero;
		if ( raceCars.Count > 0 )
		{
			float currentSpeed = raceCars[0].currentSpeed();
			// Stars shift against the first car's motion by 0.2 times its speed, then wrap at the
			// screen edges.
			speed = raceCars[0].CarVector.normalized * -currentSpeed * 0.2f;
		}
		int cnt = stars.Count;
		// Integer division keeps 13 of 40 stars.
		if ( lowFPS ) cnt = stars.Count / 3;
		for ( int i = 0; i < cnt; i++ )
		{
			var s = stars[i] + speed;
			if ( s.y < 0 ) s.y += pd.height;
			if ( s.y > pd.height ) s.y -= pd.height;
			if ( s.x < 0 ) s.x += pd.width;
			if ( s.x > pd.width ) s.x -= pd.width;
			stars[i] = s;
			DrawPixel( s, starColors[i % starColors.Length] );
		}

		this.EndAbsolute();
	}

	public void DrawObjects()
	{
		TrackSegment[] segments = track.TrackSegments;
		foreach ( TrackSegment segment in segments )
		{
			TrackObject[] trackObjects = segment.GetComponentsInChildren<TrackObject>();
			if ( !segment.active )
			{
				continue;
			}

			foreach ( TrackObject obj in trackObjects )
			{
				PixelShapes.ShapeObject shape = obj.ShapeObject;
				// The grey applies only while this object draws. Resetting to black afterwards
				// matters because black means "no override" in DrawShape, so each shape shows its
				// own colour.
				if ( obj.disabled )
				{
					shape.color = Palette16.Instance.darkGray;
				}

				DrawShapeObject( obj.transform.position, obj.angle, shape );
				shape.color = Color.black;
			}
		}
	}

	public void DrawMiniMap( TrackPoint from )
	{
		List<TrackPoint> points = track.TrackPoints;
		int nSize = points.Count;
		bool started = false;
		int cnt = MINI_MAP_COUNT;
		this.BeginAbsolute();
		// BeginAbsolute has zeroed the offset, so SetCenter snaps straight to the first point
		// instead of easing. The mini-map is drawn at scale 5.
		vectorScale = 5f;
		this.SetCenter( points[0].point );
		for ( int i = 0; i < nSize - 2; i++ )
		{
			int p1 = i;
			int p2 = ( p1 + 1 ) % points.Count;
			TrackPoint t1 = points[p1];
			TrackPoint t2 = points[p2];
			if ( t1 == from ) { started = true; }
			if ( !started ) continue;
			Color clr = Palette16.Instance.darkBlue;
			if ( cnt == MINI_MAP_COUNT ) clr = Palette16.Instance.yellow;
			DrawLine( t1.point, t2.point, clr );
			// Counting down from 40 draws up to 41 segments, and only the first is yellow. If from
			// is never reached, nothing is drawn.
			if ( cnt-- <= 0 )
			{
				break;
			}
		}
		this.EndAbsolute();
	}

	public void DrawTrack()
	{
		List<TrackPoint> points = track.TrackPoints;
		// Fewer than 16 points draws nothing.
		if ( points.Count < 16 )
		{
			return;
		}

		int nSize = points.Count;
		// draw left side backwards
		for ( int i = 0; i < nSize - 1; i++ )
		{
			// Without an end, i jumps from 0 to 2. This skips the wrap-around segment from the
			// last point to point 0 and the segment before it.
			if ( !track.HasEnd && i == 0 ) { i = 2; }
			int p1 = ( nSize - i - 1 ) % points.Count;
			int p2 = ( p1 + 1 ) % points.Count;
			TrackPoint t1 = points[p1];
			TrackPoint t2 = points[p2];

			if ( t1.segment.nextSegment == null )
			{
				continue;
			}

			int drawTrack = 2;
			if ( !t1.segment.active )
			{		// for edit , draw no track from active to inactive
				drawTrack = 1;    // track lines but no sleepers
			}

			if ( !t2.segment.active && !t2.segment.nextSegment )
			{
				continue;
			}
			// A level of 0 drops track lines and cross lines, leaving only rails and borders.
			if ( !t2.segment.active && t2.segment.prevSegment && !t2.segment.prevSegment.active && t2.segment.nextSegment && !t2.segment.nextSegment.active )
			{
				drawTrack = 0;
			}

			int nTrackColors = trackColors.Length / 2;
			// For example, trackColor 5 gives 5 % 9 = 5, so clr1 is entry 10 and clr2 alternates
			// between entries 10 and 11 with the parity of i.
			int tclr = t1.segment.trackColor % nTrackColors;
			Color clr1 = trackColors[tclr * 2];
			Color clr2 = trackColors[tclr * 2 + i % 2];

			if ( !t1.segment.active )
			{
				clr1 = Palette16.Instance.darkGray;
				clr2 = Palette16.Instance.darkGray;
			}

			Color clr3 = Color.Lerp( clr2, Color.black, 0.5f );

			Color railColor = railColors[t1.segment.sector % railColors.Length];

			// trackLines
			if ( drawTrack > 0 )
			{
				this.DrawLine( t1.outerTrack, t2.outerTrack, clr1 );
				this.DrawLine( t1.innerTrack, t2.innerTrack, clr1 );

				int railType = t1.segment.railType;
				// In low-fps mode, even-indexed points lose both their cross line and their
				// sleepers; -1 falls to the default case.
				if ( lowFPS && t1.index % 2 == 0 )
				{
					railType = -1; // draw no sleepers in low fps
				}
				else if ( t1.segment.splitWidth == 0 )
				{
					// normal line
					this.DrawLine( t1.outerTrack, t1.innerTrack, clr2 );
				}
				else
				{
					// splitted line
					this.DrawLine( t1.outerTrack, t1.outerSplit, clr2 );
					this.DrawLine( t1.innerTrack, t1.innerSplit, clr2 );
				}

				// trackRails
				if ( t1.segment.splitWidth != 0 || t2.segment.splitWidth != 0 )
				{
					// Split rails are drawn where either end of the segment has distinct inner and
					// outer split points.
					if ( ( t2.innerSplit != t2.outerSplit && t1.innerSplit == t1.outerSplit ) || ( t1.innerSplit != t1.outerSplit && t2.innerSplit == t2.outerSplit ) || t1.innerSplit != t1.outerSplit )
					{
						this.DrawLine( t1.outerSplit, t2.outerSplit, railColor );
						this.DrawLine( t1.innerSplit, t2.innerSplit, railColor );
					}
				}

				// draw sleepers
				switch ( railType )
				{
					case 0:     // straight sleepers
						{
							this.DrawLine( t2.outerRail, t1.outerTrack, clr2 );
							this.DrawLine( t2.innerRail, t1.innerTrack, clr2 );
						}
						break;

					case 1:     // broken sleepers
						{
							// A broken sleeper runs halfway toward t2's rail, then bends back to
							// t1's rail.
							Vector3 d = t2.outerRail - t1.outerTrack;
							float l = d.magnitude * 0.5f;
							Vector3 p = t1.outerTrack + d.normalized * l;

							this.DrawLine( t1.outerTrack, p, clr2 );
							this.DrawLine( p, t1.outerRail, clr2 );

							d = t2.innerRail - t1.innerTrack;
							l = d.magnitude * 0.5f;
							p = t1.innerTrack + d.normalized * l;
							this.DrawLine( t1.innerTrack, p, clr2 );
							this.DrawLine( p, t1.innerRail, clr2 );
						}
						break;

					default:
						break;
				}
			}

			// On inactive segments the rails take the cross-line colour, or a half-black version
			// of it when the track is hidden.
			if ( !t1.segment.active ) // edit mode, config active / inactive
			{
				if ( drawTrack > 0 )
				{
					railColor = clr2;
				}
				else
				{
					railColor = clr3;
				}
			}
			// trackBorderRails
			this.DrawLine( t1.innerRail, t2.innerRail, railColor );
			this.DrawLine( t1.outerRail, t2.outerRail, railColor );

			// i is 0 only when the track has an end, since otherwise i starts at 2. This caps the
			// START segment.
			if ( i == 0 && t1.segment.segmentType == TrackSegment.TrackSegmentType.START )
			{
				this.DrawLine( t1.outerRail, t1.innerRail, railColor );
			}

			if ( lowFPS && !t1.segment.active )
			{
				// no border lines in lowFPS mode
			}
			else
			{
				this.DrawLine( t1.innerBorder, t2.innerBorder, railColor );
				this.DrawLine( t1.outerBorder, t2.outerBorder, railColor );
			}

			// sectorSeparators
			if ( t1.segment.sector != t2.segment.sector )
			{
				// Where the sector changes, a tick is drawn at t2 from the rail out to the border.
				this.DrawLine( t2.innerRail, t2.innerBorder, railColor );
				this.DrawLine( t2.outerRail, t2.outerBorder, railColor );
			}
		}
	}

	public void DrawParticle( Particle p )
	{
		if ( this.lowFPS )
		{
			// Writes back to the particle, so in low-fps mode any particle has at most 1 second
			// left.
			p.ttl = Mathf.Clamp( p.ttl, 0, 1 );
		}
		switch ( p.shape )
		{
			case Particle.ParticleShape.Line:
				this.DrawLine( new Vector3( p.pos.x, p.pos.y, 0 ), new Vector3( p.posTo.x, p.posTo.y, 0 ), p.clr );
				break;
			case Particle.ParticleShape.Pixel:
				this.DrawPixel( new Vector3( p.pos.x, p.pos.y, 0 ), p.clr );
				break;
			case Particle.ParticleShape.Circle:
				this.DrawCircle( new Vector3( p.pos.x, p.pos.y, 0 ), p.radius, p.clr );
				break;
		}
	}

	public void DrawRaceCarParticles( RaceCar car )
	{
		// draw particles
		for ( int i = 0; i < car.particles.particles.Count; i++ )
		{
			DrawParticle( car.particles.particles[i] );
		}
	}

	public void DrawRaceCar( RaceCar car )
	{
		if ( car.currentArmor() <= 0 )
		{
			return;
		}

		this.DrawShapeObject( car.transform.position, car.CarRotation, car.ShapeObject );
	}

	Vector3 _savedOffset = new Vector3();
	float _savedScale = 0;

	public void BeginAbsolute()
	{
		// Calls must not nest: a second BeginAbsolute before EndAbsolute would overwrite the saved
		// values.
		this._savedOffset = this.vectorOffset;
		this._savedScale = this.vectorScale;
		vectorOffset = Vector3.zero;
		vectorScale = 1;
	}
	public void EndAbsolute()
	{
		this.vectorOffset = this._savedOffset;
		this.vectorScale = this._savedScale;
	}

	public float baseVectorScale = 35;
	float vectorScale = 30;
	Vector3 vectorOffset = Vector3.zero;
	Vector3 targetOffset = Vector3.zero;

	public void SetCenter( Vector3 c )
	{
		// Finds the offset that puts world point c at the screen centre. At scale 30, c = (1,0)
		// gives an x offset of -30 + 75 = 45. Each call moves 45 percent of the way there, and a
		// zero offset snaps to it at once.
		c *= vectorScale;
		targetOffset = c * -1;
		targetOffset += new Vector3( pd.width / 2, pd.height / 2 );
		if ( vectorOffset == Vector3.zero ) vectorOffset = targetOffset;
		vectorOffset = Vector3.Lerp( vectorOffset, targetOffset, 0.45f );
	}

	public void DrawPixel( Vector3 p, Color color )
	{
		p *= vectorScale;
		p += vectorOffset;

		pd.SetColor( color );
		// Casting to int truncates toward zero.
		pd.DrawPixel( (int)p.x, (int)p.y );
	}

	public void DrawLine( Vector3 v1, Vector3 v2, Color color )
	{
		v1 *= vectorScale;
		v2 *= vectorScale;
		v1 += vectorOffset;
		v2 += vectorOffset;

		pd.SetColor( color );
		pd.DrawLine( (int)v1.x, (int)v1.y, (int)v2.x, (int)v2.y );
	}

	public void DrawCircle( Vector3 v, float r, Color color )
	{
		v *= vectorScale;
		v += vectorOffset;

		pd.SetColor( color );
		pd.DrawCircle( (int)v.x, (int)v.y, (int)( r * vectorScale ) );
	}

	public void DrawShape( Vector3 s, float a, PixelShapes.Shape shape, Color colorOverride )
	{
		float amount = shape.angle + a;
		for ( int i = 0; i < shape.points.Length; i++ )
		{
			// Each point is shifted by shape.offset, multiplied by shape.scale, then rotated about
			// z by the shape's own angle plus a, in degrees.
			shape.pointsComputed[i] = ( Quaternion.Euler( 0, 0, amount ) * ( ( shape.points[i] + shape.offset ) * shape.scale ) );
		}

		Color clr = shape.color;
		// Black means no override.
		if ( colorOverride != Color.black )
		{
			clr = colorOverride;
		}

		if ( shape.circle > 0 )
		{
			this.DrawCircle( s + shape.pointsComputed[0], shape.circle * shape.scale, clr );
		}
		else
		{
			// Draws an open polyline: n points give n-1 segments and no closing segment.
			for ( int i = 0; i < shape.points.Length - 1; i++ )
			{
				this.DrawLine( s + shape.pointsComputed[i], s + shape.pointsComputed[i + 1], clr );
			}
		}
	}


	public void DrawShapeObject( Vector3 s, float a, PixelShapes.ShapeObject obj )
	{
		// The angle advances once per draw, so all shapes turn together.
		if ( obj.rotate != 0 )
		{
			obj.angle += obj.rotate * Time.deltaTime;
		}
		foreach ( var shape in obj.shapes )
		{
			// DrawShape adds each shape's own angle on top of obj.angle plus a.
			DrawShape( s, obj.angle + a, shape, obj.color );
		}
	}
}
