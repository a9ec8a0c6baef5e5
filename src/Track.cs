/*
 * Builds a track from the TrackSegment components under this object: segments are chained in child
 * order, given start angles, moved end to start and recomputed, then their sampled points are
 * merged into one list of TrackPoints that carry the track edges, rails and borders at each point.
 * Recompute is the entry point; it runs _Recompute twice, then ComputeTrackPoints, then sets up
 * each segment's collider. _OnDrawGizmos, when called, compares a hash of the segment parameters
 * and positions with the stored one and rebuilds when it changes. Tracks can be saved to and
 * loaded from "key: value" text files under Resources/tracks.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;

public class Track : MonoBehaviour {

	/// <summary>
	/// AddSegment derives a segment's sector as id / 16, so id 35 falls in sector 2.
	/// </summary>
	public static int segmentsPerSector = 16;

	public int randomSeed = 0;
	public float editViewIndex = 0;

	public List<TrackPoint> TrackPoints { get { return trackPoints; } }
	/// <summary>
	/// Cached children, refreshed by TrackHash, ComputeTrackPoints, _Recompute, Start and
	/// AddSegment, so TrackSegments returns whatever the last of these calls found.
	/// </summary>
	TrackSegment[] segments;
	public TrackSegment[] TrackSegments { get { return segments; } }

	/// <summary>
	/// Reset by ComputeTrackPoints and set again once a FINISH segment adds a point; _Recompute
	/// also sets it when a FINISH follows a START.
	/// </summary>
	private bool hasEnd = false;
	public bool HasEnd { get { return hasEnd; } }

	/// <summary>
	/// Last hash seen by _OnDrawGizmos; Clear sets it back to 0 so the next check sees a change.
	/// </summary>
	public int trackHash = 0;

	public string filename = string.Empty;
	public float precision = 0.25f;



	/// <summary>
	/// Sum of the distances between consecutive track points, including the edge from the last
	/// point back to the first.
	/// </summary>
	public float trackLength = 0;
	public float startAngle = 0;

	/// <summary>
	/// Once true it stays true, and IsTrackReady returns at once without recomputing.
	/// </summary>
	private bool trackReady = false;

	List<TrackPoint> trackPoints = new List<TrackPoint>();

	/// <summary>
	/// Source of segment ids, used by Start and AddSegment; it only counts up, so ids are not
	/// reused.
	/// </summary>
	private int _segmentId = 0;

	/// <summary>
	/// Weighted float sum of each child segment's parameters, position and sibling index, truncated
	/// to int. With precision 0.25 the sum starts at 125; one segment of length 10 with every other
	/// value 0 adds 200, giving 325.
	/// </summary>
	int TrackHash() {

		float hash = precision * 500;

		segments = gameObject.GetComponentsInChildren<TrackSegment>();
		foreach (var seg in segments) {
			hash += seg.length * 20;
			hash += seg.arc * 30;
			hash += seg.startRadius * 40;
			hash += seg.endRadius * 50;
			hash += seg.outerRail * 51;
			hash += seg.innerRail * 52;
			hash += seg.trackWidth * 53;
			hash += seg.splitWidth * 54;
			hash += seg.transform.position.x * 60;
			hash += seg.transform.position.y * 65;
			hash += seg.transform.position.z * 70;
			hash += seg.transform.GetSiblingIndex() * 75;
		}

		hash += startAngle;

		return (int)hash;
	}

	/// <summary>
	/// Ready needs at least 3 segments, or 8 when a RandomTrack component is present; on the first
	/// success the track is rebuilt through Recompute.
	/// </summary>
	public bool IsTrackReady() {

		if (trackReady) {
			return true;
		}
			
		int minimumSegments = 3;

		// A track with no startAngle, such as a random one, starts at 88; one loaded from a file
		// keeps its own.
		if (startAngle == 0) {
			startAngle = 88;
		}

		if (GetComponent<RandomTrack>() != null) {
			minimumSegments = 8;
		}

		if (TrackSegments.Length < minimumSegments) {
			Debug.Log("Track has not enough segments.");
			return false;
		}

		trackReady = true;
	
		Recompute();

		return trackReady;
	}


	/// <summary>
	/// Uses the cached segments array, so it covers the segments found by the most recent refresh.
	/// </summary>
	public void SetupTrackCollider() {
		foreach (TrackSegment segment in segments) {
			segment.SetupTrackCollider();
		}
	}

	/// <summary>
	/// Two passes: first the segments' points are merged into trackPoints, then each point gets its
	/// directions and its offsets to split, track edge, rail and border. A segment with a nonzero
	/// startAngle and more than 4 points keeps its points as they are; every other segment rebuilds
	/// its points from segmentPoints.
	/// </summary>
	void ComputeTrackPoints() {
					
		Vector3 prevPoint = Vector3.zero;
		trackPoints.Clear();
		hasEnd = false;

		segments = gameObject.GetComponentsInChildren<TrackSegment>();
	
		Vector3 firstPos = Vector3.zero;

		foreach (TrackSegment segment in segments) {

			if (segment.startAngle != 0 && segment.trackPoints.Count > 4) {
				foreach (var point in segment.trackPoints) {
					trackPoints.Add(point);
				}
				continue;
			}
			// recalculate segment trackpoints
			segment.trackPoints.Clear();

			foreach (Vector3 p in segment.segmentPoints) {
				// The joint shared by the end of one segment and the start of the next gives only
				// one track point.
				if (p == prevPoint) continue;
				// Reaching the first point again means the loop has closed, so the rest of this
				// segment is dropped.
				if (trackPoints.Count == 0) {
					firstPos = p;
				} else if (firstPos == p) {
					break;
				}
				TrackPoint np = new TrackPoint();
				np.index = trackPoints.Count;
				np.segment = segment;
				np.point = p;
				trackPoints.Add(np);
				segment.trackPoints.Add(np);
				prevPoint = p;
				if (segment.segmentType == TrackSegment.TrackSegmentType.FINISH) {
					hasEnd = true;
				}
			}
		}

		// Up reference that is blended toward +z at each point and carried over from point to
		// point.
		Vector3 dir = new Vector3(0, 1, 0);

		trackLength = 0;
		float mass = 1.5f;
		float outerExtent = 0.25f;
		for (int i = 0; i < trackPoints.Count; ++i) {
			// Neighbours wrap around: with 10 points, i = 0 has next 1 and previous 9, and i = 9
			// has next 0.
			int l = (i + 1) % trackPoints.Count;
			int z = (i - 1 + trackPoints.Count) % trackPoints.Count;

			Vector3 point = trackPoints[i].point;
			Vector3 point_l = trackPoints[l].point;
			Vector3 point_z = trackPoints[z].point;
			
			TrackSegment thissegment = trackPoints[i].segment;

			trackLength += Vector3.Distance(point, point_l);

			Vector3 forward = point_l - point;
			forward.Normalize();
			Vector3 back = point - point_z;
			back.Normalize();

			// On a straight stretch forward and back are parallel, so normal and sideDir are zero
			// and only the +z term moves dir.
			Vector3 normal = Vector3.Cross(forward, back);
			Vector3 sideDir = Vector3.Cross(forward, normal);

			// With mass 1.5 the +z term is weighted about 0.67 and the bend direction 1.5.
			dir += new Vector3(0, 0, 1) / mass + sideDir * mass;
			dir.Normalize();

			// Side direction is perpendicular to dir and forward, flattened to z = 0 so every
			// offset below stays in the xy plane.
			Vector3 cpsideDir = Vector3.Cross(dir, forward);
			cpsideDir.z = 0;
			cpsideDir.Normalize();

			float trackWidth = thissegment.trackWidth;
			float splitWidth = thissegment.splitWidth;
			// Width 2 with rails 0.5 and 0.3 becomes 2 * 1.5 + 0.4 = 3.4 on a split segment.
			if (splitWidth > 0) {
				// between two track widths.
				trackWidth = trackWidth * 1.5f + (thissegment.outerRail + thissegment.innerRail) / 2;
			}
			if ((trackPoints[i].segment.splitWidth > 0 && trackPoints[z].segment.splitWidth == 0) ||
				(trackPoints[i].segment.splitWidth > 0 && trackPoints[l].segment.splitWidth == 0)) {
				// Remove the split for single-entry/exit points.
				splitWidth = 0;
			}

			// Offsets run along cpsideDir from the centre point: "outer" track, rail and border go
			// negative and "inner" positive, while the split lines use the opposite signs. Width
			// 2, no split and rails 0.5 put outerTrack at -1, outerRail at -1.5 and outerBorder at
			// -1.75.
			Vector3 innerSplit = point + cpsideDir * -splitWidth * 0.5f;
			Vector3 outerSplit = point + cpsideDir * splitWidth * 0.5f;
			Vector3 outerTrackWidth = point + cpsideDir * -(trackWidth + splitWidth) * 0.5f;
			Vector3 innerTrackWidth = point + cpsideDir * (trackWidth + splitWidth) * 0.5f;
			Vector3 outerTrackWidthOffset = outerTrackWidth + cpsideDir * -thissegment.outerRail;
			Vector3 innerTrackWidthOffset = innerTrackWidth + cpsideDir * thissegment.innerRail;

			Vector3 outerBorder = outerTrackWidthOffset + cpsideDir * -outerExtent;
			Vector3 innerBorder = innerTrackWidthOffset + cpsideDir * outerExtent;

			trackPoints[i].outerSplit  = outerSplit;
			trackPoints[i].innerSplit  = innerSplit;
			trackPoints[i].outerTrack  = outerTrackWidth;
			trackPoints[i].innerTrack  = innerTrackWidth;
			trackPoints[i].outerRail   = outerTrackWidthOffset;
			trackPoints[i].innerRail   = innerTrackWidthOffset;
			trackPoints[i].outerBorder = outerBorder;
			trackPoints[i].innerBorder = innerBorder;

			trackPoints[i].sideDir  = cpsideDir;
			trackPoints[i].carDir   = forward;
			// With 10 points, points 8 and 9 both end with the carDir of point 7, since point 9
			// copies the value point 8 has just copied.
			if (i >= trackPoints.Count - 2) {
				trackPoints[i].carDir   = trackPoints[z].carDir;
			}
			// Feeds this point's orientation into dir for the next point.
			dir += Vector3.Cross(forward, cpsideDir);

		}
	}

	/// <summary>
	/// First loop links each segment to the one before it in child order and gives it a base angle:
	/// the track's startAngle from the START segment on, then each previous segment's endAngle,
	/// unless the segment has its own startAngle. Second loop recomputes each segment, moves the
	/// next one to its end point and recomputes that.
	/// </summary>
	void _Recompute() {

		TrackSegment start = null;
		TrackSegment prevSegment = null;

		float baseAngle = 0;

		segments = gameObject.GetComponentsInChildren<TrackSegment>();
		foreach (TrackSegment segment in segments) {

			// Segments ahead of the START segment in child order get base angle 0.
			if (segment.segmentType == TrackSegment.TrackSegmentType.START) {
				baseAngle = this.startAngle;
				start  = segment;
			}

			// A FINISH only links back to START when START came earlier in child order.
			if (start && segment.segmentType == TrackSegment.TrackSegmentType.FINISH) {
				segment.nextSegment = start;
				start.prevSegment = segment;
				hasEnd = true;
			}

			if (prevSegment) {
				prevSegment.nextSegment = segment;
				segment.prevSegment = prevSegment;
			}

			prevSegment = segment;

			if (segment.startAngle != 0) {
				segment.baseAngle = segment.startAngle;
			} else {
				segment.baseAngle = baseAngle;
			}

			segment.Recompute();

			baseAngle = segment.endAngle;

		}
	
		prevSegment = null;
		for (int i = 0; i < segments.Length; ++i) {

			TrackSegment segment = segments[i];
			segment.Recompute();

			prevSegment = segment; 
			
			TrackSegment nextSegment = null;
			// The break limits this loop to segment i + 1.
			for(int j = i + 1; j < segments.Length; j++) {
				nextSegment = segments[j];
				
				if (prevSegment) {
					prevSegment.nextSegment = nextSegment;
					nextSegment.gameObject.transform.position = prevSegment.endPoint;
				}
				
				prevSegment = nextSegment;
				nextSegment.Recompute();
				break;
			}
		}
	}

	/// <summary>
	/// Since the loop stops before the last segment, the modulo never wraps and the last segment
	/// gets no next link here.
	/// </summary>
	public void Recompute() {
		if (HasEnd) {
			TrackSegment[] trackSegments =TrackSegments;
			for(int i = 0; i < trackSegments.Length - 1; i++) {
				TrackSegment thisSegment = trackSegments[i];
				TrackSegment nextSegment = trackSegments[(i + 1) % trackSegments.Length];
				thisSegment.nextSegment = nextSegment;
				nextSegment.prevSegment = thisSegment;
			}
		}

		// The second pass recomputes angles and points from the positions the first pass assigned.
		for (int i = 0; i < 2; ++i) {
			_Recompute();			
		}
		
		// Points and colliders come last, since they read the segment data that was just
		// recomputed.
		ComputeTrackPoints();
		SetupTrackCollider();
	}


	/// <summary>
	/// Ids follow the initial child order.
	/// </summary>
	void Start() {
		segments = gameObject.GetComponentsInChildren<TrackSegment>();
		for (int i = 0; i < segments.Length; ++i) {
			segments[i].id = _segmentId++;
		}
		Recompute();
	}

	/// <summary>
	/// Clearing every segment's startAngle on a change makes ComputeTrackPoints rebuild all segment
	/// points instead of reusing them. Without a FINISH the closing edge from the last point to the
	/// first is not drawn.
	/// </summary>
	void _OnDrawGizmos() {
		gameObject.name = "Track";

		int newHash = TrackHash();
		if (trackHash != newHash) {
			trackHash = newHash;
			foreach (var seg in segments) {
				seg.startAngle = 0;
			}
			Recompute();
		}

		if (trackPoints.Count == 0) return;

		int maxPoint = trackPoints.Count;
		if(!hasEnd) {
			maxPoint = trackPoints.Count - 1;
		}
		for (int q = 0; q < maxPoint; ++q) {
			int q1 = q % trackPoints.Count;
			int q2 = (q1 + 1) % trackPoints.Count;

			Gizmos.color = Color.magenta;
			Gizmos.DrawLine(trackPoints[q1].point, trackPoints[q2].point);

			Gizmos.color = Color.green;
			Gizmos.DrawLine(trackPoints[q1].outerRail, trackPoints[q2].outerRail);
			Gizmos.DrawLine(trackPoints[q1].outerBorder, trackPoints[q2].outerBorder);

			Gizmos.color = Color.blue;
			Gizmos.DrawLine(trackPoints[q1].innerRail, trackPoints[q2].innerRail);
			Gizmos.DrawLine(trackPoints[q1].innerBorder, trackPoints[q2].innerBorder);

			Gizmos.color = Color.grey;
			Gizmos.DrawLine(trackPoints[q1].outerTrack, trackPoints[q2].outerTrack);
			Gizmos.DrawLine(trackPoints[q1].innerTrack, trackPoints[q2].innerTrack);
			// Cross line over the track at each point, then diagonals from each rail to the next
			// point's track edge.
			Gizmos.DrawLine(trackPoints[q1].outerTrack, trackPoints[q1].innerTrack);

			Gizmos.DrawLine(trackPoints[q1].outerRail, trackPoints[q2].outerTrack);
			Gizmos.DrawLine(trackPoints[q1].innerRail, trackPoints[q2].innerTrack);
		}
	}

	public GameObject AddSegment() {
		return AddSegment(null);
	}

	/// <summary>
	/// The new child gets a fresh id, a sector and a ttl of 3. With after, the children are first
	/// given even sibling indices 0, 2, 4 in their current order, then the new one is placed at
	/// after's index plus one, so after at 4 puts it at 5.
	/// </summary>
	public GameObject AddSegment(TrackSegment after) {
		GameObject no = new GameObject("Segment");
		TrackSegment ns = no.AddComponent<TrackSegment>();

		ns.id = _segmentId++;
		ns.sector = ns.id / segmentsPerSector;

		no.transform.SetParent(gameObject.transform);

		if (after) {			
			segments = gameObject.GetComponentsInChildren<TrackSegment>();
			int i = 0;
			foreach(TrackSegment t in segments) {	
				t.transform.SetSiblingIndex(i);
				i += 2;
			}
			
			no.transform.SetSiblingIndex(after.transform.GetSiblingIndex() + 1);
		}

		ns.ttl = 3.0f;

		return no;
	}

	/// <summary>
	/// Detached before Destroy so that lookups of the track's children during the rest of the frame
	/// no longer find it.
	/// </summary>
	public void RemoveSegment(TrackSegment segment) {

		if (segment.nextSegment) {
			segment.nextSegment.prevSegment = null;
		}

		segment.gameObject.transform.parent = null;
		Destroy(segment.gameObject);
	}

	/// <summary>
	/// Returns the point whose nearest position is closest to point. Given current, only points
	/// whose segment id differs by at most 2 count: ids 5 and 8 differ by 3 and are skipped. A best
	/// distance above 1.5 returns current; with no candidates, distance stays -1 and null is
	/// returned.
	/// </summary>
	public TrackPoint GetNearestTrackPoint(Vector3 point, TrackPoint current) {
		
		TrackPoint nearest = null;
		float distance = -1;
		
		for (int i = 0; i < trackPoints.Count; ++i) {
			TrackPoint t = trackPoints[i];


			if (current != null) {
				float segmentDist = (current.segment.id - t.segment.id);
				segmentDist = Mathf.Sqrt (segmentDist * segmentDist);
				if(segmentDist > 2.0f) continue;
			}
			
			Vector3 n = t.GetNearestPoint(point);
			float d = Vector3.Distance(n, point);		
			if (d < distance || distance < 0) {
				distance = d;
				nearest = t;
			}
		}

		// Avoid jumping to other points when nothing fits.
		if (distance > 1.5f) {
			return current;
		}
					
		return nearest;
	}

	/// <summary>
	/// Text with no newline is treated as a resource name under tracks/. Each "segment:" line
	/// starts a new TrackSegment on a temporary object and the key lines after it fill its fields;
	/// keys such as track and startAngle are ignored here.
	/// </summary>
	public List<TrackSegment> LoadSegments(string text) {
		
		List<TrackSegment> loadedSegments = new List<TrackSegment>();

		TrackSegment segment = null;

		GameObject go = new GameObject();

		string[] lines = text.Split('\n');
		if (lines.Length == 1) {
			TextAsset asset = Resources.Load<TextAsset> ("tracks/" + text);
			lines = asset.text.Split('\n');
		}
		
		foreach (string fileLine in lines) {
			
			string line = fileLine.Trim();
			if (line == string.Empty) continue;
			
			string[] parts = line.Split(':');
			if (line.StartsWith("segment:" )) {
				segment = go.AddComponent<TrackSegment>();
				loadedSegments.Add(segment);

				float value = float.Parse(parts[1], CultureInfo.InvariantCulture);
				// Type and arc are parsed as floats and truncated to int.
				segment.segmentType = (TrackSegment.TrackSegmentType)(int)value;
			}
			if (line.StartsWith("arc:" )) {
				float value = float.Parse(parts[1], CultureInfo.InvariantCulture);
				segment.arc = (int)value;
			}
			if (line.StartsWith("length:" )) {
				float value = float.Parse(parts[1], CultureInfo.InvariantCulture);
				segment.length = value;
			}
			if (line.StartsWith("startRadius:" )) {
				float value = float.Parse(parts[1], CultureInfo.InvariantCulture);
				segment.startRadius = value;
			}
			if (line.StartsWith("endRadius:" )) {
				float value = float.Parse(parts[1], CultureInfo.InvariantCulture);
				segment.endRadius = value;
			}
			if (line.StartsWith("outerRail:" )) {
				float value = float.Parse(parts[1], CultureInfo.InvariantCulture);
				segment.outerRail = value;
			}
			if (line.StartsWith("innerRail:" )) {
				float value = float.Parse(parts[1], CultureInfo.InvariantCulture);
				segment.innerRail = value;
			}
			if (line.StartsWith("trackWidth:" )) {
				float value = float.Parse(parts[1], CultureInfo.InvariantCulture);
				segment.trackWidth = value;
			}
			if (line.StartsWith("splitWidth:" )) {
				float value = float.Parse(parts[1], CultureInfo.InvariantCulture);
				segment.splitWidth = value;
			}						
		}
		
		DestroyImmediate(go);

		return loadedSegments;
	}

	/// <summary>
	/// Editor only and needs a filename. Clears the children, reads the file into one text while
	/// taking startAngle from it, then adds one segment per loaded template and recomputes.
	/// </summary>
	public void LoadFile() {
		
		if (!Application.isEditor || filename == string.Empty) return;

		Clear();
		
		string path = Application.dataPath + "/Resources/tracks/" + filename + ".txt";
		
		StreamReader reader = new StreamReader(path);
		string whole = string.Empty;
		string line;
		while ((line = reader.ReadLine()) != null) {
			
			// Each line gets a trailing newline, so any non-empty file splits into at least two
			// parts and is never taken for a resource name.
			whole += line + "\n";
			
			line = line.Trim();
			if (line == string.Empty ) continue;
			
			string[] parts = line.Split(':');
			
			if (line.StartsWith("startAngle:" )) {
				float value = float.Parse(parts[1], CultureInfo.InvariantCulture);
				// startAngle is truncated, so 88.7 loads as 88.
				startAngle = (int)value;
			}
		}
		reader.Close();
		
		List<TrackSegment> loadedSegments = LoadSegments(whole);
		
		foreach (TrackSegment nt in loadedSegments) {
			GameObject seggo = AddSegment();
			TrackSegment ns = seggo.GetComponent<TrackSegment>();
			ns.SetFromTemplate(nt);
		}
		
		Recompute();
	}

	/// <summary>
	/// Writes the layout LoadFile and LoadSegments read back, with invariant-culture numbers; the
	/// name line keeps only the last path part, so "set/oval" writes "track: oval".
	/// </summary>
	public void SaveFile() {
		
		if (!Application.isEditor || filename == string.Empty) return;
		
		string path = Application.dataPath + "/Resources/tracks/" + filename + ".txt";
		
		using StreamWriter writer = new StreamWriter(path);
		
		string[] fileparts = filename.Split('/');
		string nicename = fileparts[fileparts.Length-1];
		
		writer.WriteLine("track: " + nicename);
		writer.WriteLine("startAngle: " + startAngle.ToString(CultureInfo.InvariantCulture));
		writer.WriteLine(string.Empty);
		
		foreach (TrackSegment segment in segments) {
			
			writer.WriteLine("segment: " + (int)segment.segmentType);
			writer.WriteLine("  length: " + segment.length.ToString(CultureInfo.InvariantCulture));
			writer.WriteLine("  arc: " + segment.arc);
			writer.WriteLine("  startRadius: " + segment.startRadius.ToString(CultureInfo.InvariantCulture));
			writer.WriteLine("  endRadius: " + segment.endRadius.ToString(CultureInfo.InvariantCulture));
			writer.WriteLine("  innerRail: " + segment.innerRail.ToString(CultureInfo.InvariantCulture));
			writer.WriteLine("  outerRail: " + segment.outerRail.ToString(CultureInfo.InvariantCulture));
			writer.WriteLine("  trackWidth: " + segment.trackWidth.ToString(CultureInfo.InvariantCulture));
			writer.WriteLine("  splitWidth: " + segment.splitWidth.ToString(CultureInfo.InvariantCulture));
			writer.WriteLine(string.Empty);
		}
		
		writer.Close();
	}

	/// <summary>
	/// Children are detached and destroyed at once, so they are gone before the next lookup.
	/// </summary>
	public void Clear() {
		trackHash = 0;
		TrackSegment[] children = gameObject.GetComponentsInChildren<TrackSegment>();
		foreach (TrackSegment child in children) {
			child.gameObject.transform.parent = null;
			DestroyImmediate(child.gameObject);
		}
	}
}
