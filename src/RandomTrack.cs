/*
 * Builds an endless race track ahead of the lead car and removes old segments behind it. Start
 * loads segment templates ("features") and per-sector weight tables from Resources, then seeds the
 * track generator from the track's randomSeed, so a seed reproduces the same layout. Decoration
 * uses its own unseeded generator. Each FixedUpdate calls AddSector for the first car: it ages out
 * the oldest segment once no car is on it, adds new pieces while fewer than 8 segments exist, and
 * after any change recomputes the track and reruns DecorateTrack.
 */
using UnityEngine;
using System.Collections.Generic;

public class RandomTrack : MonoBehaviour {
	Track track;
	RaceCar[] cars;
	FastRandom _random;
	FastRandom _decorationRandom;


	class TrackFeature{
		public List<TrackSegment> segments;
	}

	/// <summary>
	/// One sector's weights: each entry in features is one ticket in the draw AddRandomSector
	/// makes, so repeated kinds are more likely.
	/// </summary>
	class SectorFeature{
		public enum Features {
			randoms,
			straights,
			angles,
			arcs,
			loops,
			chicanes,
			hairpins
		}
		public Color color = Color.yellow;
		public List<Features> features = new List<Features>();
	}

	List<TrackFeature> features = new List<TrackFeature> ();
	List<SectorFeature> sectors = new List<SectorFeature>();

	/// <summary>
	/// A template can sit in several of these lists, because each list is chosen by a substring of
	/// the load path.
	/// </summary>
	List<TrackFeature>chicanes = new List<TrackFeature>();
	List<TrackFeature> hairpins = new List<TrackFeature>();
	List<TrackFeature>loops = new List<TrackFeature>();
	List<TrackFeature>angles = new List<TrackFeature>();
	/// <summary>
	/// Every loaded template goes into features. It is also filed under each category whose word
	/// appears in its path, so "features/chicane_1" goes into chicanes.
	/// </summary>
	void LoadTrackFeature(string path) {
		TrackFeature feature = new TrackFeature ();
		features.Add (feature);
		feature.segments = this.track.LoadSegments (path);
		if (path.Contains ("chicane")) {
			chicanes.Add (feature);
		}
		if (path.Contains ("hairpin")) {
			hairpins.Add (feature);
		}
		if (path.Contains ("loop")) {
			loops.Add (feature);
		}
		if (path.Contains ("angle")) {
			angles.Add (feature);
		}
	}
	/// <summary>
	/// Parses a text asset line by line. A "sector:" line starts a new sector. "features:" opens a
	/// block of "name: count" lines, and a blank line closes it. "color:" lines are skipped.
	/// </summary>
	void LoadSectorFeature(string path) {
		TextAsset textAsset = Resources.Load<TextAsset>( path );
		string[] lines = textAsset.text.Split (new char[] { '\n' });	
		// This first sector is not added to sectors; only sectors opened by a "sector:" line are
		// kept.
		SectorFeature sector = new SectorFeature();
		int f = -1;
		foreach(string l in lines) {
			string line = l.Trim();
			if (line == string.Empty) {
				// A blank line ends the features block, so later "key: value" lines are ignored
				// until the next "features:".
				f = -1;
				continue;
			}
			if(line.StartsWith("sector:")) {
				sector = new SectorFeature();
				sectors.Add(sector);
				continue;
			}
			if(line.StartsWith("features:")){
				f = 0;
				continue;
			}
			if(line.StartsWith("color:")) {
				continue;
			}
			string[] words = line.Split(new char[] {':'});
			if(words.Length != 2) {
				continue;
			}
			string key = words [0];
			if(words[1].Trim() == string.Empty) {
				continue;
			}
			// Fractional counts are truncated, so "loops: 2.7" adds two tickets.
			int amount = (int)(float.Parse(words[1]));
			try
			{
				// Only lines inside a features block count. A name that is not a Features member
				// makes Enum.Parse throw, and the empty catch skips that line.
				if(f == 0) {
					SectorFeature.Features type = (SectorFeature.Features)System.Enum.Parse(typeof(SectorFeature.Features), key);
					for(int k=0;k<amount;k++) {
						sector.features.Add(type);
					}
				}
			}
			catch{
			}
		}
	
	}
	public void Start() {
		this.track = GetComponent<Track> ();
		LoadTrackFeature ("features/chicane_1");
		LoadTrackFeature ("features/chicane_2");
		LoadTrackFeature ("features/angle_1");
		LoadTrackFeature ("features/angle_2");
		LoadTrackFeature ("features/loop_1");
		LoadTrackFeature ("features/loop_2");
		LoadTrackFeature ("features/hairpin");
		LoadSectorFeature ("data/sectors");
		// A seed of 0 means no fixed track: a fresh seed is drawn and reduced modulo 32768, then
		// written back into the track.
		if (this.track.randomSeed == 0) {
			this._random = new FastRandom ();
			this.track.randomSeed = _random.Next() % 32768;
		}
		// Reseeding from randomSeed makes every later segment roll repeat for the same seed.
		// Decoration draws come from a separate generator, so they never shift this sequence.
		this._random = new FastRandom(this.track.randomSeed);
		this._decorationRandom = new FastRandom();
		this.cars = GetComponentsInChildren<RaceCar>();
	}
	
	public void FixedUpdate() {
		// Only the first RaceCar found under this object drives track growth and removal.
		if (cars.Length > 0) {
			this.AddSector(cars[0]);
		}
	}
	/// <summary>
	/// Appends a new segment with the same shape fields (width, rails, split, length, arc, radii,
	/// type) and returns the new object, not the source.
	/// </summary>
	public GameObject CloneSegment(TrackSegment segment) {
		GameObject g = track.AddSegment();
		TrackSegment n = g.GetComponent<TrackSegment> ();
		n = g.GetComponent<TrackSegment> ();
		n.trackWidth = segment.trackWidth;
		n.innerRail = segment.innerRail;
		n.outerRail = segment.outerRail;
		n.splitWidth = segment.splitWidth;
		n.length = segment.length;
		n.arc = segment.arc;
		n.startRadius = segment.startRadius;
		n.endRadius = segment.endRadius;
		n.segmentType = segment.segmentType;
		Debug.Log ("Cloning : " + segment.segmentType);
		return g;

	}
	public GameObject AddLineSegment() {
		GameObject g = track.AddSegment();
		TrackSegment segment = g.GetComponent<TrackSegment> ();
		// Width is in [0.5, 2.5), each rail in [0.35, 0.85), and length (below) in [2, 18).
		float trackWidth = 0.5f + (float)(_random.NextDouble()*2);
		float innerRail = 0.35f + (float)(_random.NextDouble()*0.5);
		float outerRail = 0.35f + (float)(_random.NextDouble()*0.5);
		// Three times out of four both rails match.
		if (_random.Next() % 4 != 0) {
			innerRail = outerRail;
		}
		segment.trackWidth = trackWidth;
		segment.innerRail = innerRail;
		segment.outerRail = outerRail;
		segment.length = 2 + (float)(_random.NextDouble()*16);
        // Segments at least 4 long get a split lane 30% of the time, with a width in [0.15, 0.5).
        if (segment.length >= 4)
        {
            if (_random.Next() % 100 < 30)
            {
                segment.splitWidth = 0.15f + (float)(_random.NextDouble() * 0.35f);
            }
        }
        // When the segment's sector is below 4, any split is removed.
        if (segment.sector < 4)
        {
            segment.splitWidth = 0f;
        }
        g.name = "Segment_Straight";
		return g;
	}
	public GameObject AddArcSegment() {
		GameObject g = this.AddLineSegment ();
		TrackSegment segment = g.GetComponent<TrackSegment> ();
		// The raw arc is in [25, 300), and values over 100 are halved. Example: 280 → 140. Since
		// 140 > 120 it loses up to 80, say 20 → 120. Since 120 > 100 it is halved to 60 and the
		// segment is cloned, giving two 60° arcs.
		float arc = 25 + (float)(_random.NextDouble()*275);
		if (arc > 100) {
			arc /= 2f;
		}
		float radius = 0.05f + (float)(_random.NextDouble()*0.5);
		segment.arc = (int)arc;
		segment.startRadius = radius;
		segment.endRadius = radius;
		segment.segmentType = TrackSegment.TrackSegmentType.ARC_LEFT;
		if (_random.Next()%2 == 0) {
			segment.segmentType = TrackSegment.TrackSegmentType.ARC_RIGHT;
		}
		if (segment.arc > 120) {
			segment.arc -= (int)(80 * _random.NextDouble());
		}
		g.name = "Segment_Arc";
		// When the split happens, the returned object is the clone, not the first half.
		if (segment.arc > 100) {
			segment.arc = segment.arc / 2;
			return this.CloneSegment(segment);
		}
		return g;
	}
	/// <summary>
	/// Two arcs in a row. The second has the same angle, reversed radii and the opposite turn
	/// direction, so the pair bends one way and then back.
	/// </summary>
	public GameObject AddChicaneSegment() {
		GameObject go1 = this.AddArcSegment ();
		TrackSegment s1 = go1.GetComponent<TrackSegment> ();
		GameObject go2 = this.AddArcSegment ();
		TrackSegment s2 = go2.GetComponent<TrackSegment> ();
		s1.arc = (int)(s1.arc * 0.8f);
		s2.arc = s1.arc;
		s2.startRadius = s1.endRadius;
		s2.endRadius = s1.startRadius;
		s2.segmentType = (s1.segmentType == TrackSegment.TrackSegmentType.ARC_RIGHT) ? TrackSegment.TrackSegmentType.ARC_LEFT : TrackSegment.TrackSegmentType.ARC_RIGHT;
		go1.name = "Segment_Chicane_A";
		go2.name = "Segment_Chicane_B";
		return go1;
	}
	/// <summary>
	/// Three arcs in a row, all turning the same way with the same angle. The first keeps a
	/// constant radius, and the third uses the original end radius for both ends.
	/// </summary>
	public GameObject AddLoopSegment() {
		GameObject go1 = this.AddArcSegment ();
		TrackSegment s1 = go1.GetComponent<TrackSegment> ();
		GameObject go2 = this.AddArcSegment ();
		TrackSegment s2 = go2.GetComponent<TrackSegment> ();
		GameObject go3 = this.AddArcSegment ();
		TrackSegment s3 = go3.GetComponent<TrackSegment> ();
		s1.arc = (int)(s1.arc * 0.8f);
		s2.arc = s1.arc;
		s2.startRadius = s1.startRadius;
		s2.endRadius = s1.endRadius;
		s2.segmentType = s1.segmentType;
		s3.arc = s1.arc;
		s3.startRadius = s1.endRadius;
		s3.endRadius = s1.endRadius;
		s3.segmentType = s1.segmentType;
		s1.endRadius = s1.startRadius;
		go1.name = "Segment_Loop_A";
		go2.name = "Segment_Loop_B";
		go3.name = "Segment_Loop_C";
		
		return go1;


	}

	/// <summary>
	/// Appends one new segment per template segment, in template order, each copied with
	/// SetFromTemplate.
	/// </summary>
	void AddFeature(TrackFeature f){
		foreach (TrackSegment ts in f.segments) {
			GameObject g = track.AddSegment ();
			TrackSegment n = g.GetComponent<TrackSegment> ();
			n.SetFromTemplate(ts);
		}
		
	}

	public void AddRandomFeature() {
		// Picks uniformly by the seeded generator's value modulo the list size. Each AddRandom*
		// method below works the same way on its own list.
		int n = _random.Next () % features.Count;
		this.AddFeature (features [n]);
	}

	public void AddRandomChicane() {
		int n = _random.Next () % chicanes.Count;
		this.AddFeature (chicanes [n]);
	}

	public void AddRandomLoop() {
		int n = _random.Next () % loops.Count;
		this.AddFeature (loops [n]);
	}
	
	public void AddRandomHairpin() {
		int n = _random.Next () % hairpins.Count;
		this.AddFeature (hairpins [n]);
	}
	
	public void AddRandomAngle() {
		int n = _random.Next () % angles.Count;
		this.AddFeature (angles [n]);
	}

	/// <summary>
	/// If the new straight is longer than 100, it is halved and a copy appended, so the total
	/// length is kept.
	/// </summary>
	public void AddLineSegmentSafe() {
		GameObject g = AddLineSegment();
		TrackSegment s = g.GetComponent<TrackSegment>();
		if (s.length > 100) {
			s.length = s.length / 2f;
			CloneSegment(s);
		}
	}

	/// <summary>
	/// The car's current sector selects a weight table, wrapping past the last one. Straights and
	/// arcs return after one piece. Every other ticket adds its template and then falls through to
	/// a second roll, and "randoms" adds only that second roll.
	/// </summary>
	public void AddRandomSector(RaceCar car) {
		int index = car.trackPosition.segment.sector;
		SectorFeature sector = this.sectors [index % this.sectors.Count];
		int n = _random.Next () % sector.features.Count;
		switch (sector.features [n]) {
		case SectorFeature.Features.randoms:
			break;
		case SectorFeature.Features.straights:
			AddLineSegmentSafe();
			return;
		case SectorFeature.Features.angles:
			this.AddRandomAngle ();
			break;
		case SectorFeature.Features.arcs:
			AddArcSegment ();
			return;
		case SectorFeature.Features.loops:
			this.AddRandomLoop ();
			break;
		case SectorFeature.Features.chicanes:
			this.AddRandomChicane ();
			break;
		case SectorFeature.Features.hairpins:
			this.AddRandomHairpin ();
			break;
		}

		// The second roll has 7 + features.Count outcomes. With the 7 templates loaded in Start
		// that is 14: 0 gives an arc, 1–2 a chicane, 3–4 a loop, 5 a straight, and 6–13 (8 of 14)
		// a random template.
		switch (_random.Next() % (7 + this.features.Count)) {
		case 0:
			AddArcSegment();
			break;
		case 1: case 2:
			AddChicaneSegment();
			break;
		case 3: case 4:
			AddLoopSegment();
			break;
		case 5:
			AddLineSegment();
			break;
		default:
			AddRandomFeature();
			break;
		}
	}

    /// <summary>
    /// Walks every track point and places pickups, arrows and rail styles on segments that are
    /// still open for decoration. A segment is closed once it holds at least one object per point.
    /// </summary>
    public void DecorateTrack()
    {
        
        foreach (TrackPoint p in this.track.TrackPoints)
        {
            TrackSegment segment = p.segment;
            // Skips points on the last segment, on segments whose collider setup is below 3 or
            // that are already closed, and the first 20 points of segments 0 and 1.
            if (segment.nextSegment == null || segment.colliderSetup < 3 || segment.objects == -1 || (p.segment.id < 2 && p.index < 20))
            {
                continue;
            }
            // Sectors not divisible by 3 with unequal rails get rail type 1.
            if ((segment.sector % 3 != 0) && (segment.innerRail != segment.outerRail))
            {
                segment.railType = 1;
            }
            // Integer division, so the colour index rises by one every four sectors' worth of
            // segment ids.
            segment.trackColor = segment.id / (Track.segmentsPerSector * 4);
            TrackObject[] objs = segment.GetComponentsInChildren<TrackObject>();
            int n = segment.segmentPoints.Count;
            TrackObject to = null;
            if (objs.Length < n)
            {
                // 5% of points on unsplit segments get an arrow, which may be upgraded below. When
                // that roll fails, including on split segments, the 4% round-pickup roll is tried
                // instead.
                if ((this._decorationRandom.Next() % 100) < 5 && segment.splitWidth == 0f)
                { 
                    to = segment.AddTrackObject(p);
                    if (to != null)
                    {
                        to.type = "track_arrow";
                        int rn = this._decorationRandom.Next() % 100;
                        int chance = 15;
                        // The speed-pad chance grows with the one-based sector number. Sector
                        // index 8 gives 9, so 15 + 5 + 10 = 30%. If no pad is chosen, 1 in 10
                        // arrows becomes an item pickup instead.
                        if (((segment.sector + 1) > 3))
                        {
                            chance += 5;
                        }
                        if (((segment.sector + 1) > 7))
                        {
                            chance += 10;
                        }
                        if (((segment.sector + 1) > 10))
                        {
                            chance += 15;
                        }
                        if (rn < chance)
                        {
                            to.type = "speed_pad";
                        }
                        else if (this._decorationRandom.Next() % 10 == 0)
                        {
                            to.type = "item_pickup";
                            to.item = this._decorationRandom.Next() % 4;
                        }
                    }
                }
                else
                if ((this._decorationRandom.Next() % 100) < 4)
                {
						// A round pickup is moved 80% of the way to the inner or outer edge. On
						// the third outcome it stays put, except on split segments, where it goes
						// to the outer edge.
						to = segment.AddTrackObject (p);
						if (to) {
								switch (this._decorationRandom.Next() % 3) {
				               case 0:
					                    to.transform.position += (p.innerTrack - to.transform.position) * (0.7f+0.1f);
					                    break;
				                case 1:
					                    to.transform.position += (p.outerTrack - to.transform.position) * (0.7f+0.1f);
					                    break;
				                default:
                                        if (segment.splitWidth > 0)
                                        {
                                            to.transform.position += (p.outerTrack - to.transform.position) * (0.7f + 0.1f);
                                        }
                                        break;
				                }
						to.type = "item_pickup_round";
         
						}
                }
                if (to != null)
                {
                    // Each new object gets a gravity-free body and a 0.45-radius trigger, so cars
                    // register it by trigger overlap rather than a solid collision.
                    Rigidbody2D r = to.gameObject.AddComponent<Rigidbody2D>();
                    r.gravityScale = 0;
                    CircleCollider2D c = to.gameObject.AddComponent<CircleCollider2D>();
                    c.radius = 0.45f;
                    c.isTrigger = true;
                }
            } else
            {
                //Disable objects on this segment after setup
                p.segment.objects = -1;
            }
        }

    }

    /// <summary>
    /// Returns whether the track changed. Nothing happens once the track has an end or before the
    /// car has a position.
    /// </summary>
    public bool AddSector(RaceCar car)
    {
        if (track.HasEnd || car.trackPosition == null)
        {
            return false;
        }
        TrackPoint currentPoint = car.trackPosition;
		// Reference points 4 points behind and 2 ahead of the car, wrapping around the point list.
		TrackPoint player = this.track.TrackPoints [(currentPoint.index - 4 + this.track.TrackPoints.Count) % this.track.TrackPoints.Count];
		TrackPoint end = this.track.TrackPoints [(currentPoint.index + 2) % this.track.TrackPoints.Count];
        TrackSegment playerSegment = player.segment;
        TrackSegment endSegment = end.segment;
        TrackSegment[] s = this.track.TrackSegments;
        int max = 8;
        int i = 0;
        bool trackChanged = false;
        // Checks the oldest segment up to 8 times per call while at least 8 segments exist, until
        // it is removed. The loop returns early when the oldest one is within 3 segments of the
        // player.
        while (s.Length >= max && i++ < max)
        {
            if (s[0] == playerSegment || s[0] == endSegment)
            {
                return false;
            }
            // The squared id gap is compared with 9, so a gap of 2 or less blocks removal. For
            // example, player id 12 and oldest id 10 give 4 < 9.
            int distT = playerSegment.id - s[0].id;
			distT = distT * distT;
            if (distT < 9)
            {
                return false;
            }
            // The second segment's start angle is reset to its base angle before the oldest one
            // can be removed.
            s[1].startAngle = s[1].baseAngle;

            bool gc = true;
            RaceCar rdrone = null;
            // A car on the oldest segment or the one after it keeps the oldest from being removed.
            foreach (RaceCar rc in cars)
            {
                if (rc.trackPosition.segment.id == s[0].id)
                {
                    gc = false;	
                    rdrone = rc;
                    break;
                }
                if (s[0].nextSegment)
                {
                    if (rc.trackPosition.segment.id == s[0].nextSegment.id)
                    {
                        gc = false;
                        rdrone = rc;
                        break;
                    }
                }
            }
            if (rdrone != null)
            {
                // A drone holding up removal is pushed forward with ForceAdvance.
                if (rdrone.isDrone)
                {
                    rdrone.ForceAdvance();
                }
            }
            if (gc)
            {
                // ttl can drop up to 8 times per call, once per loop pass. A blocked segment's ttl
                // is set to 3, so at deltaTime 0.02 it loses 0.16 per call and is removed after
                // about 19 calls once free.
                s[0].ttl -= Time.deltaTime;
                if (s[0].ttl <= 0)
                {
                    track.RemoveSegment(s[0]);
                    trackChanged = true;
                    // s still holds the removed segment first, so the loop stops here.
                    break;
                }
            }
            else
            {
                // While any car is on or next to the oldest segment, its countdown restarts at 3
                // seconds.
                s[0].ttl = 3f;
            }
        }
        // s is the array taken before any removal, so a call that removed a segment (length at
        // least 8) never adds one. The next call sees the shorter track and adds.
        if (s.Length < max)
        {
			this.AddRandomSector(car);
            trackChanged = true;
        }
		if (trackChanged) {
			// Geometry is rebuilt before decorating, so DecorateTrack sees the updated points.
			track.Recompute ();
			this.DecorateTrack();
		}
		return trackChanged;
	}
}
