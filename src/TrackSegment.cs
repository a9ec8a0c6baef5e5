/*
 * Builds one piece of a 2D track as a MonoBehaviour: a straight, a one-degree-per-step arc, a
 * start piece or a finish piece that steers back to the first segment. Recompute generates raw
 * points for the segment type in a scratch list, then thins them into segmentPoints by the parent
 * Track's precision. SetupTrackCollider builds inner and outer rail EdgeCollider2D chains from
 * trackPoints, joining each onto the previous segment's colliders. Both methods are retried across
 * passes through their counters and wait until nextSegment is linked, and collider setup also
 * waits for the previous segment.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TrackSegment : MonoBehaviour {

	public enum TrackSegmentType {
		STRAIGHT = 0,
		ARC_LEFT = 1,
		ARC_RIGHT = 2,
		START = 3,
		FINISH = 4
	};

  public int railType = 0;
  public int trackColor = 0;

  public int id = 0;
	public int sector = 0;

	public bool active = false;

	/// <summary>
	/// Base step length in world units; it is multiplied by or replaced with the parent Track's
	/// precision depending on the method.
	/// </summary>
	private const float precision = 0.25f;

  public List<TrackPoint> trackPoints = new List<TrackPoint>();

	public TrackSegmentType segmentType = TrackSegmentType.STRAIGHT;

	/// <summary>
	/// For arcs, the number of one-degree turning steps, so the total turn equals arc degrees.
	/// </summary>
	public int arc = 2;


	public float length = 4.0f;

	// radius of the arc if not a straight (meters)
	public float startRadius = 1.0f;
	public float endRadius = 1.0f;

	// track width
	public float outerRail = 0.5f;
	public float innerRail = 0.5f;
	public float trackWidth = 2.0f;
	public float splitWidth = 0.0f;

  public int objects = 2; // num objects to place per segment when the map is created

	// which way the track is facing at the start of this segment
	public float baseAngle = 0.0f;
	public float startAngle = 0.0f; // corrected by ground normal

	// normal of the track plane
	public Vector3 normal = new Vector3(0, 1.0f, 0);

	// where the track ends
	public float endAngle = 0.0f;
	public Vector3 endPoint = Vector3.zero;

	// how long the track has existed when loaded from a replay
	public float ttl = 3.0f;

	// recursion stackoverflow protection (for building a completely broken track)
	public int recomputed = 0;
	/// <summary>
	/// Pass counter for SetupTrackCollider, with the same reset rules; a nonzero value also lets
	/// the next segment go ahead.
	/// </summary>
	public int colliderSetup = 0;

	#pragma warning disable 0219

	/// <summary>
	/// Scratch list of unthinned points; cleared at the end of every Recompute.
	/// </summary>
	private List<Vector3> _segmentPoints = new List<Vector3>();
	// for the track mesh
	public List<Vector3> segmentPoints = new List<Vector3>();

	Color gizmoColor = Color.magenta;

	public TrackSegment prevSegment;
	public TrackSegment nextSegment;

	public float TotalWidth {
		get {
			// With the defaults this is 2 + 0 + 0.5 + 0.5 = 3.
			return trackWidth + splitWidth + innerRail + outerRail;
		}
	}

	/// <summary>
	/// Copies only the shape parameters; position, angles, links and counters stay as they are.
	/// </summary>
	public void SetFromTemplate(TrackSegment t)
	{
		segmentType = t.segmentType;
		arc = t.arc;
		length = t.length;
		startRadius = t.startRadius;
		endRadius = t.endRadius;
		outerRail = t.outerRail;
		innerRail = t.innerRail;
		trackWidth = t.trackWidth;
		splitWidth = t.splitWidth;
	}

  /// <summary>
  /// Places a new child TrackObject at a world position unless an existing child TrackObject lies
  /// within 0.5 units, in which case it returns null.
  /// </summary>
  public TrackObject AddTrackObject(Vector3 position)
  {
    // don't put things too close together
    TrackObject[] toList = GetComponentsInChildren<TrackObject>();
    foreach(TrackObject to in toList)
    {
      if (Vector3.Distance(to.transform.position, position) < 0.5f)
        return null;
    }

    GameObject obj = new GameObject("trackObject");
    obj.transform.SetParent(gameObject.transform);
    TrackObject trackObject = obj.AddComponent<TrackObject>();
    trackObject.transform.position = position;
    trackObject.segment = this;
    return trackObject;
  }

  public TrackObject AddTrackObject(TrackPoint tp)
  {
    // Point data is copied only when the object was actually placed.
    TrackObject obj = AddTrackObject(tp.point);
    if (obj != null)
    {
      obj.SetFromTrackPoint(tp);
    }
    return obj;
  }

  /// <summary>
  /// Walks from the segment origin along baseAngle (degrees, 0 is +X, in the XY plane) in equal
  /// steps. The step is 0.25 times the Track's precision, and the count is length divided by that,
  /// truncated. Example with no Track: length 4 gives 16 steps of 0.25 and 17 points. With zero
  /// steps endPoint stays at the start and endAngle keeps its old value.
  /// </summary>
  void ComputeStraight() {

		arc = 0;
		startRadius = 0;
		endRadius = 0;

		_segmentPoints.Clear ();

		Vector3 cur = this.gameObject.transform.position;
		endPoint = cur;
		_segmentPoints.Add (cur);

    // ask a track for its precision
    Track trackComponent = GetComponentInParent<Track>();
    float trackPrecision = TrackSegment.precision;
    if( trackComponent )
    {
      trackPrecision = trackComponent.precision * TrackSegment.precision;
    }
    int segments = (int)(length / trackPrecision);
    for(int j=0; j<segments; j++)
		{

      float angle = baseAngle;
      Vector3 pos = Vector3.zero;
			pos.x = Mathf.Cos (angle * Mathf.Deg2Rad);
			pos.y = Mathf.Sin (angle * Mathf.Deg2Rad);

			pos.Normalize ();
      pos *= trackPrecision;

      Vector3 nextPos = cur + pos;
      _segmentPoints.Add(nextPos);
      endPoint = nextPos;
      endAngle = angle;


			cur = nextPos;
		}
	}


  /// <summary>
  /// Turns one degree per step, +1 for ARC_LEFT and -1 otherwise, moving radius units each step.
  /// The radius grows by (endRadius - startRadius) / arc after each use, so the last step is one
  /// increment short of endRadius. Example: arc 4, radii 1 to 3, step lengths 1, 1.5, 2, 2.5. With
  /// arc 0 the loop never runs.
  /// </summary>
  void ComputeArc() {

		length = 0; // we don't use this

		_segmentPoints.Clear ();

		Vector3 cur = this.gameObject.transform.position;
		endPoint = cur;
		_segmentPoints.Add (cur);

		float angle = baseAngle;

		float radius = startRadius;

		float deltaRadius = ((endRadius - startRadius) / arc);

		int turn = (segmentType == TrackSegmentType.ARC_LEFT) ? 1 : -1;

		for (int j = 0; j < arc; j++) {

      angle += turn;

      Vector3 pos = Vector3.zero;
			pos.x = Mathf.Cos (angle * Mathf.Deg2Rad);
			pos.y = Mathf.Sin (angle * Mathf.Deg2Rad);
			pos.Normalize ();

      pos *= radius;

      // start radius coming to the end, if it's changing (spirals)
      radius += deltaRadius;

			// add to the track
      Vector3 nextPos = cur + pos;
      _segmentPoints.Add(nextPos);

      cur = nextPos;

			// where is it going
			endPoint = nextPos;
      endAngle = angle;

		}
	}

  /// <summary>
  /// Steers from this segment toward the position of the first TrackSegment under the parent Track.
  /// With fewer than three children under the Track it leaves no points.
  /// </summary>
  void ComputeEnd() {

    /**
     * This just computes up to the line the track should terminate at
     */

    // end track. we just go straight to the point
    arc = 0;
    startRadius = 0;
    endRadius = 0;
    length = 0;

    _segmentPoints.Clear();

    Track track = GetComponentInParent<Track>();
    if (track.transform.childCount < 3)
        return;

    Vector3 p0 = this.gameObject.transform.position;
    endPoint = p0;
    _segmentPoints.Add(p0);

    Vector3 dest = track.transform.GetComponentsInChildren<TrackSegment>()[0].transform.position;

    float angle = baseAngle;

    Vector3 p1 = p0;
    Vector3 target = dest;

    float trackPrecision = TrackSegment.precision;
    if( track ) {
        trackPrecision = track.precision;
    }
    // arc angle in degrees
    float deltaAngle = 4.0f;

    // pixels per arc iteration
    float step = trackPrecision * TrackSegment.precision;

    float distToTarget = 0;

    const float e = 0.5f;
 

    // Greedy steering: take whichever turn lands closer to the target, stopping within 0.5 units
    // or after 400 steps. The target itself is then appended as the final point.
    for(int n=0; n<400; n++) {

        // counter-clockwise
        Vector3 pos = Vector3.zero;
        float angleLeft = angle + deltaAngle;
        pos.x = Mathf.Cos (angleLeft * Mathf.Deg2Rad);
        pos.y = Mathf.Sin (angleLeft * Mathf.Deg2Rad);
        pos.Normalize ();
        pos *= step;

        Vector3 nextL = p1 + pos;

        // clockwise
        pos = Vector3.zero;
        float angleRight = angle - deltaAngle;
        pos.x = Mathf.Cos (angleRight * Mathf.Deg2Rad);
        pos.y = Mathf.Sin (angleRight * Mathf.Deg2Rad);
        pos.Normalize ();
        pos *= step;

        Vector3 nextR = p1 + pos;

        // prefer closer angle to orig dest
        float distL = Vector3.Distance (target, nextL); 
        float distR = Vector3.Distance (target, nextR);

        if (distL < distR) {
        p1 = nextL;
        angle = angleLeft;
        distToTarget = distL;
        }
        else {
        p1 = nextR;
        angle = angleRight;
        distToTarget = distR;
        }
        _segmentPoints.Add(p1);

        if (distToTarget < e) { // close enough
          break;
        }
    }
    _segmentPoints.Add(dest);
  }


  // track finalized when we know who's next, and what angle our next one is at
  public bool finalized {
    get {
			// A segment whose startAngle is exactly zero is never treated as finalized.
			return (startAngle != 0.0f && nextSegment != null);
    }
  }

  /// <summary>
  /// Regenerates segmentPoints unless already finalized, the pass limit is hit (more than 8
  /// passes), or nextSegment is still null, which resets the counter for a later pass.
  /// </summary>
  public void Recompute() {

    if (recomputed > 8)
      return;

    if (finalized)
      return;

    if( (segmentPoints.Count == 0 || nextSegment == null)) {

      if( nextSegment == null ) { // not on this pass, next time around
        recomputed = 0;
        return;
      }
    }
    recomputed += 1;

		if ((segmentType == TrackSegmentType.STRAIGHT) || (segmentType == TrackSegmentType.START)) {
			ComputeStraight ();
		}

		if (segmentType == TrackSegmentType.ARC_LEFT || segmentType == TrackSegmentType.ARC_RIGHT) {
			ComputeArc ();
		}

		if (segmentType == TrackSegmentType.FINISH) {
			ComputeEnd ();
		}

    // Thinning keeps the first and last raw points, plus any interior point at least
    // trackPrecision from the last kept one. Example: a straight under a Track with precision 1
    // has raw steps of 0.25, so roughly every fourth point survives.
    float trackPrecision = TrackSegment.precision;
    Track track = gameObject.GetComponentInParent<Track>();
    if( track ) {
        trackPrecision = track.precision;
    }
    segmentPoints.Clear();
    Vector3 lastPoint = Vector3.zero;
    for(int i=0; i<_segmentPoints.Count; ++i) {
        bool accept = false;
        if( i == 0 || i == _segmentPoints.Count - 1 ) {
            accept = true;
        }
        Vector3 pos = _segmentPoints[i];
        if( !accept ) {
            float dist = Vector3.Distance(pos, lastPoint);
            if( dist >= trackPrecision ) {
                accept = true;
            }
        }
        if( accept ) {
            segmentPoints.Add(pos);
            lastPoint = pos;
        }
    }
    _segmentPoints.Clear();
  }


	/// <summary>
	/// Vector3.Angle gives 0 to 180 degrees; when `to` points more than 90 degrees away from +X the
	/// result is mirrored to 360 minus it.
	/// </summary>
	float CalculateAngle(Vector3 from, Vector3 to) {
		Vector3 right = Vector3.right;

		float ang = Vector3.Angle (from, to);

		float a = Vector3.Angle (right, to);
		if (a > 90) {
			ang = 360 - ang;
		}

		return ang;
	}

	/// <summary>
	/// Odd-numbered lines are drawn red and the rest in gizmoColor, which is yellow only for the
	/// selected pass before it resets to magenta. Drawing also renames the GameObject after its
	/// segment type.
	/// </summary>
	void _OnDrawGizmos() {

		for (int i = 1; i < segmentPoints.Count; i++) {

			Gizmos.color = gizmoColor;

			if ((i % 2) != 0) {
				Gizmos.color = Color.red;
			}
      Gizmos.DrawLine (segmentPoints[i - 1], segmentPoints[i]);
		}

		gizmoColor = Color.magenta;

	    name = "Segment-" + segmentType;
	}

  void Start() {
    recomputed = 0;
    colliderSetup = 0;
  }

  void OnDrawGizmosSelected() {
        gizmoColor = Color.yellow;
        _OnDrawGizmos ();
    }

  /// <summary>
  /// Builds two rail colliders, or four when splitWidth is positive, reusing existing ones on later
  /// passes. It stops after five counted passes.
  /// </summary>
  public void SetupTrackCollider()
  {
    // give up after a few unsuccessful attempts
    if (colliderSetup > 4)
      return;

    if (segmentPoints.Count == 0 || nextSegment == null) {
      if (nextSegment == null) { // not on this pass, next time around
        colliderSetup = 0;
        return;
      }
    }

    // defer whilst the previous segment is being setup
    if (prevSegment && prevSegment.colliderSetup == 0)
      return;

    colliderSetup += 1;
    float edgeRadius = 0.1f;

    // reuse previously added colliders if re-creating
    EdgeCollider2D [] edges = gameObject.GetComponents<EdgeCollider2D>();

    if (edges.Length == 0)
    {
      EdgeCollider2D edge = gameObject.AddComponent<EdgeCollider2D>();
      edge.edgeRadius = edgeRadius;
      edge.tag = "outerRail";

      EdgeCollider2D edge2 = gameObject.AddComponent<EdgeCollider2D>();
      edge2.edgeRadius = edgeRadius;
      edge2.tag = "innerRail";

      if (splitWidth > 0)
      {
        edge = gameObject.AddComponent<EdgeCollider2D>();
        edge.edgeRadius = edgeRadius;
        edge.tag = "outerRail";

        edge2 = gameObject.AddComponent<EdgeCollider2D>();
        edge2.edgeRadius = edgeRadius;
        edge2.tag = "innerRail";
      }

      edges = gameObject.GetComponents<EdgeCollider2D>();
    }

    List<Vector2> p = new List<Vector2>();
    List<Vector2> q = new List<Vector2>();

    List<Vector2> p2 = new List<Vector2>();
    List<Vector2> q2 = new List<Vector2>();

    // ensure 2d collider doesn't break at segment join
    if(prevSegment != null) {
      EdgeCollider2D[] prevEdges = prevSegment.gameObject.GetComponents<EdgeCollider2D>();
      if (prevEdges.Length > 0)
      {
        Vector2 offset = prevSegment.transform.position - transform.position;
        for (int j = 0; j < 2; j++)
        {
          Vector2 p0 = prevEdges[0].points[prevEdges[0].points.Length - 2 + j] + offset;
          Vector2 q0 = prevEdges[1].points[prevEdges[1].points.Length - 2 + j] + offset;
          p.Add(p0);
          q.Add(q0);
        }
      }
    }

    // The last trackPoint is skipped, and points are made relative to this transform's position
    // because collider points are local.
    for (int i=0; i<trackPoints.Count-1; i++) {
			TrackPoint pt = trackPoints [i];
      p.Add(pt.outerRail - transform.position);
      q.Add(pt.innerRail - transform.position);

      if (splitWidth > 0)
      {
        p2.Add(pt.outerSplit - transform.position);
        q2.Add(pt.innerSplit - transform.position);
      }
    }

    edges [0].points = p.ToArray ();
    edges [1].points = q.ToArray ();
    if( edges.Length > 2 ) {
      edges[2].points = p2.ToArray();
      edges[3].points = q2.ToArray();
    }

  }

  /// <summary>
  /// Applies the same ignore flag to every EdgeCollider2D on this object, covering split rails too.
  /// </summary>
  public void IgnoreCollision(Collider2D col, bool ignore) {
    EdgeCollider2D[] edges = gameObject.GetComponents<EdgeCollider2D>();
    foreach (EdgeCollider2D edge in edges)
    {
      Physics2D.IgnoreCollision(col, edge, ignore);
    }
  }

}
