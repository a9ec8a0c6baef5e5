/*
 * Drives one car in a top-down 2D race using its Rigidbody2D. Each physics step it finds the car
 * on its parent track, clamps speed, turns the heading toward a target direction kept inside a
 * cone around the track direction, applies throttle or braking, and emits spark and trail
 * particles. Callers set CarVector and call throttleUp, throttleDown or liftThrottle before a
 * step; the step clears the throttle at its end, so input must be sent again every step. Armour
 * gates scoring, upgrades and travel counting, and at zero the car is damped to a stop. Drones get
 * no score, no status messages and no collision damage.
 */
using System;

using UnityEngine;

public class RaceCar : MonoBehaviour
{
    public enum Upgrades
    {
        Speed,
        Boost,
        Handling,
        Shields
    }

    public float timeBehind;
    public Game game;

    /// <summary>
    /// Overwritten in FixedUpdate from the current speed, clamped to 1..4, once the car is on a
    /// segment that has a successor. Setting it from outside only lasts until then.
    /// </summary>
    public float multiplier = 1f;
    public float baseMultiplier = 2f;

    public float leadMultiplier = 0f;
    public float score = 0f;

    /// <summary>
    /// Both are refreshed from trackPosition each step. nextSegment keeps its previous value when
    /// the current segment has no successor.
    /// </summary>
    public int currentSegment = 0;
    public int nextSegment = 0;

    public bool isDrone = false;

    /// <summary>
    /// Levels rise in steps of 2 from 0 and stop once they equal 10, so each line allows five
    /// upgrades. Each maxed line adds 1 to upgradesMultiplier.
    /// </summary>
    public int speedUpgrade = 0;
    public int boostUpgrade = 0;
    public int handlingUpgrade = 0;
    public int armourUpgrade = 0;

    /// <summary>
    /// When true, speed is capped at 0.0125 of max speed and boost no longer raises speed.
    /// </summary>
    public bool capSpeed = false;

    public ParticleManager particles;
    /// <summary>
    /// Set each step from the segment's sector. It scales both the reported speed and the speed
    /// cap.
    /// </summary>
    float speedScale = 1f;
    /// <summary>
    /// Converts physics units into the displayed units used by Speed, SpeedIndicator and Travel.
    /// </summary>
    float scale = 12.5f;

    public string carShapeId = "ship_1";
    PixelShapes.ShapeObject obj = null;
    public PixelShapes.ShapeObject ShapeObject
    {
        get
        {
            if (obj == null)
            {
                // Fetched once on first access and cached, so changing carShapeId later does not
                // change the returned object.
                obj = PixelShapes.Instance().GetShapeObject(this.carShapeId);
            }
            return obj;
        }
    }

    /// <summary>
    /// Local-space points that FixedUpdate rotates by the heading into carShapeComputed. AddTrail
    /// reads index 0 as the trail origin.
    /// </summary>
    Vector3[] carShape = new Vector3[4];
    Vector3[] carShapeComputed = new Vector3[4];
    public bool cameraFollow = false;

    /// <summary>
    /// The contact, center and road counters drop by one each physics step and count as active
    /// while above zero. _stallCounter holds seconds instead. Only Start and Reset refill
    /// _inRoadCounter, so isInRoad holds for about 50 steps. After that the braking branch of
    /// FixedUpdate runs every step.
    /// </summary>
    float _stallCounter = 0f;
    int _inCarContactCounter = 0;
    int counterReset = 50;
    int _inRoadCounter = 50;
    int _inCenterCounter = 0;

    /// <summary>
    /// Example: a speed-based 3, a lead bonus of 0.5 and two maxed upgrades give 5.5.
    /// </summary>
    public float Multiplier
    {
        get
        {
            return multiplier + leadMultiplier + upgradesMultiplier;
        }
    }

    public float upgradesMultiplier
    {
        get
        {
            float m = 0;

            m += speedUpgrade >= 10 ? 1 : 0;
            m += boostUpgrade >= 10 ? 1 : 0;
            m += handlingUpgrade >= 10 ? 1 : 0;
            m += armourUpgrade >= 10 ? 1 : 0;

            return m;
        }
    }

    /// <summary>
    /// Points are p * baseMultiplier * Multiplier. With the defaults p = 25 and base 2, and a
    /// Multiplier of 3, that gives 150. The status text shows "+50x3": the base points before the
    /// multiplier.
    /// </summary>
    public void Score(float p = 25f, bool sounds = true)
    {
        if (this.isDrone)
        {
            return;
        }

        if (_currentArmor <= 0f)
        {
            return;
        }

        float points = p * this.baseMultiplier * this.Multiplier;
        this.score += points;

        RaceUI.Instance.AddStatus("+" + (int)(p * this.baseMultiplier) + "x" + this.Multiplier, 2f);

        if (this.game && sounds)
        {
            this.game.PlayEffect(Game.SoundEffect.POSITIVE);
        }
    }

    public void Upgrade(Upgrades i, bool pregame = false)
    {
        this.Upgrade((int)i, pregame);
    }

    /// <summary>
    /// Outside pregame, every accepted upgrade also scores 200 base points without the score sound,
    /// and non-drones hear the upgrade sound. This happens even when the chosen line is already
    /// maxed.
    /// </summary>
    public void Upgrade(int i, bool pregame = false)
    {
        int pointsUp = 2;

        if (_currentArmor <= 0f)
        {
            return;
        }

        if (!pregame)
        {
            this.Score(200f, false);
            if (this.game && !this.isDrone)
            {
                this.game.PlayEffect(Game.SoundEffect.UPGRADE);
            }
        }

        switch (i)
        {
            case (int)Upgrades.Speed:

                if (speedUpgrade == 10)
                {
                    // Engine at max
                    this.SetStatus("Engine at max", 2f);
                }
                else
                {
                    speedUpgrade += pointsUp;
                    // After five engine upgrades the top speed is 80 and the acceleration force is
                    // 400.
                    _maxSpeed += 4f;
                    _accelerationRate += 10f;

                    this.SetStatus("Engine upgraded", 2f);
                }

                break;

            case (int)Upgrades.Boost:

                if (boostUpgrade == 10)
                {
                    // Boosters at max
                    this.SetStatus("Boosters at max", 2f);
                }
                else
                {
                    boostUpgrade += pointsUp;
                    // Boost time is in milliseconds, so five upgrades give 1000 + 5 * 300 = 2500.
                    _boostUpTime += 300f;

                    this.SetStatus("Boosters upgraded", 2f);
                }

                break;

            case (int)Upgrades.Handling:

                if (handlingUpgrade == 10)
                {
                    // Handling at max
                    this.SetStatus("Handling at max", 2f);
                }
                else
                {
                    handlingUpgrade += pointsUp;
                    // After five upgrades the handling is 0.02 + 5 * 0.0115 = 0.0775.
                    _handling += 0.0115f;

                    this.SetStatus("Handling upgraded", 2f);
                }

                break;

            case (int)Upgrades.Shields:

                if (armourUpgrade == 10)
                {
                    // Armour at max
                    this.SetStatus("Shields beyond repair", 2f);
                }
                else
                {
                    // A repair only happens below 100 armour, so a car at 95 goes to 105. At 100
                    // or more nothing changes and no message is shown. armourUpgrade counts
                    // repairs, so after five repairs the shields report "beyond repair".
                    if (_currentArmor < 100f)
                    {
                        _currentArmor += 10f;
                        armourUpgrade += pointsUp;

                        this.SetStatus("Shields repaired", 2f);
                        break;
                    }
                }

                break;
        }
    }

    public float Speed()
    {
        // Example: a physics speed of 6 at speedScale 1 reads as 75.
        return (_currentSpeed * scale) * speedScale;
    }

    public float SpeedIndicator()
    {
        // The result is a fraction of a nominal top of 12 physics units: 75 / 150 gives 0.5. The
        // physics cap is 60 * speedScale, so the value can exceed 1.
        float max = (12f) * scale * speedScale;
        return Mathf.Floor(this.Speed()) / max;
    }

    public float Travel()
    {
        // Accumulated distance in display units, floored.
        return Mathf.Floor(_currentTravel * scale);
    }

    public void SetStatus(string s, float t)
    {
        if (this.isDrone)
        {
            return;
        }

        RaceUI.Instance.AddStatus(s, t);
    }

    /// <summary>
    /// Returns degrees in 0..360, turning counterclockwise from +Y to the direction from one point
    /// to the other.
    /// </summary>
    private static float CalculateAngle(Vector3 from, Vector3 to)
    {
        return Quaternion.FromToRotation(Vector3.up, to - from).eulerAngles.z;
    }

    /// <summary>
    /// Measures the angle from +X, unlike CalculateAngle, which measures from +Y.
    /// </summary>
    private static Vector3 CalculateVector(float angle)
    {
        float a = angle * Mathf.Deg2Rad;
        return new Vector3(Mathf.Cos(a), Mathf.Sin(a), 0f);
    }

    /// <summary>
    /// Keeps f inside the cone between r and l. If f is farther from either edge than the edges are
    /// from each other, it lies outside, and the nearer edge is returned. With unit vectors and
    /// maxAngle 45 the edges are about 1.414 apart. A heading 100° off center is about 1.907 from
    /// the far edge, so it snaps to the near edge.
    /// </summary>
    static Vector3 CapAngleForward(Vector3 f, Vector3 r, Vector3 l)
    {
        float disRL = Vector3.Distance(r, l);
        float disRF = Vector3.Distance(r, f);
        float disLF = Vector3.Distance(l, f);

        if (disRL < disRF || disRL < disLF)
        {
            if (disRF < disLF)
            {
                return r;
            }
            else
            {
                return l;
            }
        }
        else
        {
            return f;
        }
    }

    /// <summary>
    /// The cone edges and the clamped forward direction from the last physics step.
    /// </summary>
    public Vector3[] DebugVectors
    {
        get
        {
            return new Vector3[] {
                anglePointLeft,
                anglePointRight,
                anglePointForward
            };
        }
    }

    public bool isInCarContact
    {
        get
        {
            return _inCarContactCounter > 0;
        }
    }

    public bool isBoostUp
    {
        get
        {
            return boost > 0f;
        }
    }

    public bool isInRoadCenter
    {
        get
        {
            return _inCenterCounter > 0;
        }
    }

    public bool isInRoad
    {
        get
        {
            return _inRoadCounter > 0;
        }
    }

    public bool isStalled
    {
        get
        {
            // True after more than 3 seconds of full throttle below speed 1 while not reversing.
            return _stallCounter > 3f;
        }
    }

    public Vector3 CarVector
    {
        get
        {
            return _carDirVector;
        }
        // The setter only changes the target. FixedUpdate eases the actual heading toward it, so
        // reading the value straight after setting it still returns the old heading.
        set
        {
            _targetDirVector = value.normalized;
        }
    }

    public float CarRotation
    {
        get
        {
            return angle;
        }
    }

    public float currentSpeed()
    {
        return _currentSpeed;
    }

    public float currentArmor()
    {
        return _currentArmor;
    }

    public float currentTravel()
    {
        return _currentTravel;
    }

    public void SetShape(int i)
    {
        // Whatever the index, the shape becomes one point half a unit behind the center.
        // carShapeComputed is resized to match so the rotation loop in FixedUpdate stays in
        // bounds.
        carShape = new Vector3[1];

        carShape[0] = new Vector3(0f, -0.5f, 0f);

        carShapeComputed = new Vector3[this.carShape.Length];
    }

    private void Start()
    {
        this.timeBehind = 0f;

        this.game = this.GetComponentInParent<Game>();

        _random = new FastRandom();

        this.particles = new ParticleManager();
        this.particles.Init();

        this.SetShape(0);

        // The collider is solid, not a trigger, so contacts go to OnCollisionEnter2D and
        // OnCollisionStay2D. The trigger handlers are not used for it.
        CircleCollider2D col = base.gameObject.AddComponent<CircleCollider2D>();
        col.tag = "car";
        col.radius = 0.5f;
        col.isTrigger = false;

        this.rigidBody = this.GetComponent<Rigidbody2D>();
        this.collider = col;
    }

    /// <summary>
    /// Clears throttle and velocity and refills the on-road window. Armour, boost, reverse state
    /// and heading are kept.
    /// </summary>
    public void Reset()
    {
        _controlSpeed = 0f;
        _inRoadCounter = counterReset;

        rigidBody.velocity = Vector2.zero;
    }

    public void throttleUp()
    {
        _controlSpeed = 1f;
    }

    public void throttleDown()
    {
        _controlSpeed = -1f;
    }

    public void liftThrottle()
    {
        _controlSpeed = 0f;
    }

    public void boostUp()
    {
        float boostSet = _boostUpTime;

        // The boost is topped up rather than stacked: 400 ms left with a boost time of 1000
        // becomes 1000.
        if (boost < boostSet)
        {
            boost = boostSet;
        }

        if (this.game && !this.isDrone)
        {
            this.game.PlayEffect(Game.SoundEffect.UPGRADE);
            RaceUI.Instance.AddStatus("Speed boost", 2f);
            // Non-drones also score 300 base points. Score plays its own sound on top of the
            // upgrade sound.
            this.Score(3 * 100f);
        }
    }

    public TrackPoint trackPosition;
    public TrackPoint trackTarget;
    public int racingLine = 0; // 0 = center, 1 = left, 2 = right
    public float racingLineIndex = 0.5f; // 0-1 for position along track
    public Vector3 racingLineVector = Vector3.zero;
    public Vector3 racingLineTangent = Vector3.zero;

    /// <summary>
    /// The step order matters. It handles wreck damping and particles, then track lookup with
    /// position snapping, racing line and camera target, then the speed cap, heading and rotation,
    /// handling blend, braking and throttle, and finally clears the throttle.
    /// </summary>
    private void FixedUpdate()
    {
        if (_currentArmor <= 0f)
        {
            _currentArmor = 0f;
            // Each step keeps 20% of the velocity: 10 becomes 2, then 0.4.
            rigidBody.velocity = Vector3.Lerp(rigidBody.velocity, Vector3.zero, 0.8f);
        }

        _inCarContactCounter--;
        _inCenterCounter--;
        _inRoadCounter--;

        // Low armour keeps spark bursts coming. This branch refills the counter once it runs out,
        // and puts the spark origin at the car itself.
        if (sparks <= 0 && _currentArmor < 20f)
        {
            sparks = 4;
            sparkOffset = Vector3.zero;
        }

        // The post-decrement spends one burst per step. With sparks at 4 the test passes, sparks
        // becomes 3, and the count is 1 + Next() % 4.
        if (sparks-- > 0)
            AddSparks(sparkOffset + transform.position, 1 + (_random.Next() % (sparks+1)));

        // Inside FixedUpdate, Unity's Time.deltaTime returns the fixed timestep.
        float delta = Time.deltaTime;
        particles.UpdateParticles(delta);

        Vector2 v2 = rigidBody.velocity;
        float carSpeed = v2.magnitude;

        if (_currentArmor > 0f && carSpeed > 0f)
        {
            float prevDist = 0f;

            // A zero prevPosition means nothing was recorded yet, so the first moving step adds no
            // distance. Steps while stopped leave prevPosition alone.
            if (this.prevPosition != Vector3.zero)
            {
                prevDist = Vector3.Distance(prevPosition, this.transform.position);
            }

            _currentTravel += prevDist;
            prevPosition = this.transform.position;
        }

        Vector3 pos = gameObject.transform.position;

        // The track is looked up lazily from a parent the first time it is needed.
        if (!this.track)
        {
            this.track = gameObject.GetComponentInParent<Track>();
        }

        // Check pos with track position

        this.trackPosition = track.GetNearestTrackPoint(pos, trackPosition);
        this.currentSegment = this.trackPosition.segment.id;
        if (this.trackPosition.segment.nextSegment)
        {
            this.nextSegment = this.trackPosition.segment.nextSegment.id;
        }
        
        // A segment with no successor snaps the car to the nearest track point and ends the step
        // early. The speed cap, steering, throttle, trail and the throttle reset are all skipped.
        if (this.trackPosition.segment == null || this.trackPosition.segment.nextSegment == null)
        {
            // Shortcut
            gameObject.transform.position = this.trackPosition.point;
            return;
        }

        // Speed scale ramps with the segment's sector as sector / 10, clamped to 0.2..1.5. For
        // example, sector 5 gives 0.5 and sector 25 gives 2.5, which clamps to 1.5.
        this.speedScale = Mathf.Clamp(trackPosition.segment.sector / 10f, 0.2f, 1.5f);
        // Mathf.Lerp clamps t, so speed 6 gives 3, speed 1 gives 0.5 clamped up to 1, and speed 10
        // or more gives 5 clamped to 4.
        this.multiplier = Mathf.Floor(Mathf.Clamp(Mathf.Lerp(0f, 5, _currentSpeed / 10), 1f, 4f));
        // Unlike the earlier shortcut, this snap lets the rest of the step run.
        if (this.currentSegment > 1 && this.nextSegment == 0 && this.trackPosition.segment.segmentType != TrackSegment.TrackSegmentType.FINISH)
        {
            // Popped back shortcut
            gameObject.transform.position = this.trackPosition.point;
        }

        // The car is snapped back once it is farther than TotalWidth / 1.2 from the nearest track
        // point.
        if (Vector3.Distance(pos, trackPosition.point) > trackPosition.segment.TotalWidth / 1.2)
        {
            // Drift warp
            gameObject.transform.position = trackPosition.point;
        }

        // Only the camera-following car activates segments: the current and next one, plus one
        // more if the next has fewer than 10 points. It deactivates the segment two back.
        if (this.cameraFollow)
        {
            this.trackPosition.segment.active = true;
            if (this.trackPosition.segment.nextSegment)
            {
                this.trackPosition.segment.nextSegment.active = true;
                if (this.trackPosition.segment.nextSegment.segmentPoints.Count < 10 && this.trackPosition.segment.nextSegment.nextSegment)
                {
                    this.trackPosition.segment.nextSegment.nextSegment.active = true;
                }
            }
            if (this.trackPosition.segment.prevSegment && this.trackPosition.segment.prevSegment.prevSegment)
            {
                this.trackPosition.segment.prevSegment.prevSegment.active = false;
            }
        }

        TrackSegment[] segments = track.GetComponentsInChildren<TrackSegment>();

        foreach (TrackSegment ts in segments)
        {
            // The square root of the square is the absolute id difference. With currentSegment 5,
            // segments 3 to 7 collide with the car and all others are ignored.
            float m = this.currentSegment - ts.id;
            m = Mathf.Sqrt(m * m);

            bool disable = (m > 2);

            ts.IgnoreCollision(this.collider, disable);
        }

        bool split = false;
        if (this.trackPosition.segment.splitWidth > 0f
            || (this.trackPosition.segment.nextSegment != null && this.trackPosition.segment.nextSegment.splitWidth > 0f)
        )
        {
            split = true;
        }

        if (split)
        {
            this.racingLineIndex = this.racingLine != 2 ? 0.75f : 0.25f;
        }
        else
        {
            this.racingLineIndex = 0.5f;
        }

        // Calculate racing line vector    
        // The target is three track points ahead. The modulo wraps it past the last point back to
        // the start of a closed track.
        trackTarget = this.track.TrackPoints[(this.trackPosition.index + 3) % this.track.TrackPoints.Count];

        // The line is picked from the target point, nearest to a spot slightly ahead of the car
        // along its heading.
        this.racingLine = this.trackTarget.GetNearestLine(pos + (this.CarVector * 0.05f));

        Vector3 racingLinePosition = Vector3.Lerp(this.trackTarget.innerRail, this.trackTarget.outerRail, this.racingLineIndex);
        Vector3 raceLineVector = (racingLinePosition - pos);
        // The look-ahead offset is 2.5 while moving forward and 1.5 otherwise. racingLineVector
        // eases toward it at 8 * deltaTime per step and becomes the camera target further down.
        Vector3 raceLineOffset = raceLineVector.normalized * (_currentSpeed > 0f ? 2.5f : 1.5f);

        this.racingLineVector = Vector3.Lerp(this.racingLineVector, pos + raceLineOffset, Time.deltaTime * 8f);

        // Boost
        if (boost > 0)
        {
            // Boost is stored in milliseconds: the default boost time of 1000 lasts about one
            // second. Each upgrade adds 300, or 0.3 seconds.
            boost -= delta * 1000;
            if (!this.capSpeed)
            {
                // This raises only the local speed, 5% per step, before the cap. The velocity
                // changes only if the boosted value exceeds the cap. The boosted value still feeds
                // _currentSpeed and the handling blend.
                carSpeed *= 1.05f;
            }
        }

        // Example: max speed 60 at speedScale 0.5 caps at 30. With capSpeed set, the cap is 0.75.
        float cappedSpeed = _maxSpeed * this.speedScale;

        if (this.capSpeed)
        {
            // Cap for slow motion effects
            cappedSpeed = _maxSpeed * 0.0125f;
        }

        if (carSpeed > cappedSpeed)
        {
            carSpeed = cappedSpeed;
            rigidBody.velocity = v2.normalized * cappedSpeed;
        }

        // This limits only the recorded speed and what is derived from it. The body's velocity is
        // not changed here.
        if (_inReverse && carSpeed > _maxReverseSpeed)
        {
            carSpeed = _maxReverseSpeed;
        }

        _currentSpeed = carSpeed;

        // The track direction runs from the current point to the target point on the chosen racing
        // line. Adding 90 converts the up-based angle into the cos/sin form that is measured from
        // +X.
        float trackAngle = CalculateAngle(this.trackPosition.GetRacingLinePoint(this.racingLine), this.trackTarget.GetRacingLinePoint(this.racingLine));

        float z = (trackAngle + 90f - maxAngle) * Mathf.Deg2Rad;
        anglePointLeft = new Vector2(Mathf.Cos(z), Mathf.Sin(z));
        anglePointLeft.Normalize();

        z = (trackAngle + 90f + maxAngle) * Mathf.Deg2Rad;
        anglePointRight = new Vector2(Mathf.Cos(z), Mathf.Sin(z));
        anglePointRight.Normalize();

        float gap = Vector3.Distance(_targetDirVector, _carDirVector);
        float factor = gap / 0.05f;

        // Large gaps close faster. A gap of 0.5 at delta 0.02 gives 0.2, so 20% of the gap closes
        // this step. A factor of 1 snaps the heading to the target.
        factor = Mathf.Clamp(factor * delta, 0f, 1f);

        _carDirVector = Vector3.Lerp(_carDirVector, _targetDirVector, factor);

        float prevAngle = rigidBody.rotation;
        float angle = CalculateAngle(Vector3.zero, _carDirVector);
        float z2 = (angle + 90f) * Mathf.Deg2Rad;
        Vector2 vec = new Vector2(Mathf.Cos(z2), Mathf.Sin(z2));
        vec.Normalize();

        anglePointForward = CapAngleForward(vec, anglePointRight, anglePointLeft);

        angle = CalculateAngle(Vector3.zero, anglePointForward.normalized);
        z2 = (angle + 90f) * Mathf.Deg2Rad;
        vec = new Vector2(Mathf.Cos(z2), Mathf.Sin(z2));
        vec.Normalize();
        
        // The body rotation moves 25% of the way toward the clamped angle each step. vec, rebuilt
        // from the clamped direction, drives the handling blend.
        rigidBody.rotation = Mathf.LerpAngle(prevAngle, angle, 0.25f);
        // targetPosition is a point ahead of the car at 0.35 of its speed, in the clamped heading
        // direction.
        targetPosition = base.transform.position + (anglePointForward.normalized * carSpeed * 0.35f);

        this.angle = angle;

        float scaler = 0.45f;

        for (int i = 0; i < carShapeComputed.Length; i++)
        {
            carShapeComputed[i] = Quaternion.Euler(0, 0, angle) * (carShape[i] * scaler);
        }

        targetPositionCamera = this.racingLineVector;

        if (carSpeed > _driftThreshold && !_inDrift)
        {
            _inDrift = (_steerDirection == _maxSteeringAngle || _steerDirection == -_maxSteeringAngle);
            _driftSpeed = carSpeed * 2;
        }

        if (_inDrift)
        {
            if (_steerDirection == _maxSteeringAngle || _steerDirection == -_maxSteeringAngle)
            {
                if (_driftSpeed > _driftThreshold * 0.5f)
                {

                }
            }
        }

        if (carSpeed < 1f && _controlSpeed == 1f && !_inReverse)
        {
            _stallCounter += delta;
        }
        else
        {
            _stallCounter = 0f;
        }

        if (carSpeed != 0 && !_inReverse) // Movement off while stopped/breaking
        {
            // The new velocity is (v + vec * speed * handling) / (1 + handling), which bends the
            // motion toward the heading. Example: handling 0.02, v = (10, 0), vec = (0, 1) gives
            // (10, 0.2) / 1.02 ≈ (9.80, 0.196).
            float handling = _handling;

            Vector2 sensitivity = vec * (carSpeed * handling);

            if (_inReverse)
            {
                sensitivity *= -1;
            }

            Vector2 newVelocity = new Vector2(v2.x + sensitivity.x, v2.y + sensitivity.y);
            newVelocity *= 1f / (1f + handling);

            rigidBody.velocity = newVelocity;
        }

        // Breaking
        if (_controlSpeed == 0 || !isInRoad)
        {
            // This subtracts speed * delta against the motion, so velocity scales by (1 - delta):
            // 20 at delta 0.02 becomes 19.6. A zero velocity normalizes to zero and stays put.
            Vector2 curr = rigidBody.velocity;
            Vector2 slow = curr;

            float fw = rigidBody.velocity.magnitude;

            if (_controlSpeed != 0 && carSpeed < 5f)
            {
            }

            slow *= -1;
            slow.Normalize();
            slow = slow * (fw * delta);
            curr = curr + slow;
            rigidBody.velocity = curr;
        }

        // Throttle in the current direction of travel accelerates. Throttle the other way brakes
        // through _decelerate, which flips the reverse state once speed would reach zero.
        if (_controlSpeed == 1)
        {
            if (_inReverse)
            {
                _decelerate(delta);
            }
            else
            {
                _accelerate(1f, vec, delta);
            }
        }

        if (_controlSpeed == -1)
        {
            if (_inReverse)
            {
                _accelerate(-1f, vec, delta);
            }
            else
            {
                _decelerate(delta);
            }
        }

        // The throttle is cleared here, so a car that gets no input on the next step coasts and
        // brakes.
        rigidBody.angularVelocity = 0;
        _controlSpeed = 0;

        if (_currentSpeed > 0f && _currentArmor > 0f)
        {
            this.AddTrail();
        }
    }

    private void _accelerate(float d, Vector2 dir, float delta)
    {
        // The force along transform.up is rate * delta * d: 350 * 0.02 = 7 per step at the default
        // rate.
        float fw = _accelerationRate * delta * d;

        if (_inDrift)
        {
            fw *= 0.4f;
        }

        rigidBody.AddForce(transform.up * fw);
    }

    private void _decelerate(float delta)
    {
        Vector2 vec2 = new Vector2(rigidBody.velocity.x, rigidBody.velocity.y);

        float newSpeed = _currentSpeed;

        // Each step removes _brakeForce * delta, for example 10 * 0.02 = 0.2. When that would
        // reach zero or below, the reverse state flips and the velocity is left unchanged for that
        // step.
        newSpeed -= _brakeForce * delta;

        if (newSpeed <= 0f)
        {
            _inReverse = !_inReverse;
            return;
        }

        vec2 = vec2.normalized * newSpeed;

        rigidBody.velocity = vec2;
    }

    /// <summary>
    /// Tuning values. Boost time is in milliseconds, speeds are in physics units, and Upgrade
    /// raises several of these.
    /// </summary>
    float _boostUpTime = 1000f;
    float _steerResponse = 50f;
    float _maxSteeringAngle = 0.4f;
    float _maxHandling = 0.135f;
    float _handling = 0.02f;
    float _maxSpeed = 60f;
    float _maxReverseSpeed = 1f;
    float _accelerationRate = 350f;
    float _driftThreshold = 10f;
    float _brakeForce = 10f;

    /// <summary>
    /// Starts at 100. At zero the car counts as wrecked: it is damped to a stop and ignores
    /// scoring, upgrades and further damage.
    /// </summary>
    float _currentArmor = 100f;
    /// <summary>
    /// sparks counts the remaining steps of spark bursts. sparkOffset is the burst origin relative
    /// to the car's position.
    /// </summary>
    int sparks = 0;
    Vector3 sparkOffset = new Vector3();

    float angle = 0f, boost = 0f;

    /// <summary>
    /// Half-width of the steering cone, in degrees either side of the track direction.
    /// </summary>
    public float maxAngle = 45f;

    Vector3 _carDirVector = Vector3.zero;
    Vector3 _targetDirVector = Vector3.zero;

    Vector3 prevPosition = Vector3.zero;
    Vector3 prevTrailPosition = Vector3.zero;

    Vector3 anglePointLeft;
    Vector3 anglePointRight;
    Vector3 anglePointForward;

    bool _inReverse = false;
    bool _inDrift = false;
    float _driftSpeed = 0f;

    float _controlSpeed = 0f;
    float _steerDirection = 0f;
    float _currentSpeed = 0f;

    float _currentTravel = 0f;

    Rigidbody2D rigidBody;
    public Vector3 targetPosition;
    public Vector3 targetPositionCamera;

    private FastRandom _random;

    CircleCollider2D collider;

    Track track;
    
    void AddSparks (Vector2 pos, int count) {
        // No sparks are drawn below speed 0.5.
        if (this._currentSpeed < 0.5f) {
            return;
        }

        Color[] spark = new Color[] {
            TextureDraw.Palette16.Instance.yellow,
            TextureDraw.Palette16.Instance.orange
        };

        // The drift target starts at the heading. It gets a random amount added to x and y scaled
        // by a random factor, then grows with speed, so faster cars throw sparks farther back.
        Vector3 off = _carDirVector;

        off.x += (float)_random.NextDouble() * 0.5f;
        off.y *= (float)_random.NextDouble() * 0.5f;
        off *= _currentSpeed * 0.20f;

        for (int i = 0; i < count; i++) {
            Particle p = particles.CreateParticle (0, pos, 1f, spark[_random.Next() % spark.Length], 0f, 0);

            p.InterpolatePosition (pos - new Vector2(off.x, off.y));

            p.InterpolateColor (new Color(0f, 0f, 0f, 0f));
        }
    }

    void AddTrail () {
        // The trail starts from the rotated rear point, pulled a further 0.45 toward the center.
        Vector3 pos = transform.position + (carShapeComputed[0] * 0.45f);

        Color trailColor = TextureDraw.Palette16.Instance.orange;

        // A zero prevTrailPosition means no previous point yet, so the first call only records the
        // position. Trail lines join successive rear positions.
        if (prevTrailPosition != Vector3.zero) {
            // While boosting, or at random about 1 step in 20 above speed 5, the trail turns pink
            // and throws 24 sparks.
            if (this.boost > 0f || (this._currentSpeed > 5f && _random.Next () % 20 == 0)) {
                AddSparks (transform.position + carShapeComputed[0], 24);
                trailColor = TextureDraw.Palette16.Instance.pink;
            }
            Particle p = particles.CreateParticle (0, pos, 1.8f, trailColor);
            p.posTo = prevTrailPosition;
            p.shape = (Particle.ParticleShape.Line);
            p.InterpolateColor (new Color(0f, 0f, 0f, 0f));

            p = particles.CreateParticle (0, pos, 0.1f, trailColor);
            p.posTo = prevTrailPosition;
            // The second, short-lived line ends within 0.05 of the previous point on each axis,
            // which gives the trail a ragged edge.
            p.posTo = new Vector2(p.posTo.x + (-0.05f + ((float)_random.NextDouble() * 0.1f)), p.posTo.y + (-0.05f + ((float)_random.NextDouble() * 0.1f)));

            p.shape = (Particle.ParticleShape.Line);
        }

        prevTrailPosition = pos;
    }

    /// <summary>
    /// Spawns c yellow bursts jittered within 0.2 of the car, each growing to a random radius and
    /// living 0.2 longer than that radius. The first burst starts at once and the rest wait a
    /// random delay, followed by fireworks and the upgrade sound for non-drones.
    /// </summary>
    void AddExplosion (int c) {
        Vector3 p = transform.position;

        for (int i = 0; i < c; i++) {
            Particle part = particles.CreateParticle (0, p, 0f, TextureDraw.Palette16.Instance.yellow, 0.1f, 0);
            part.pos.x += (float) _random.NextDouble() * 0.4f - 0.2f;
            part.pos.y += (float) _random.NextDouble() * 0.4f - 0.2f;
            part.InterpolateRadius(0.5f + ((float)_random.NextDouble() * 1.2f));
            part.delay = (float)_random.NextDouble() * 1.0f;
            if (i == 0)
            {
                part.delay = 0f;
            }
            part.ttl = 0.2f + part.radiusTo;
            part.InterpolateColor (new Color(0f, 0f, 0f, 0f));
        }

        particles.CreateFireworks (1, p, 64, 0.2f);
        if (this.game && !this.isDrone)
        {
            this.game.PlayEffect (Game.SoundEffect.UPGRADE);
        }
    }

    public void ForceAdvance()
    {
        // Jumps to the target point three ahead and sets the target heading from it. The actual
        // heading then eases round over the next steps.
        transform.position = this.trackTarget.point;
        this.CarVector = this.trackTarget.carDir;
    }

    /// <summary>
    /// Ignored once the car is wrecked. Example: armour 40 hit at speed 24 takes 12 and drops to
    /// 28, which is below 30 and forces at least 8 spark steps. Below 5 the armour is zeroed and
    /// the car explodes.
    /// </summary>
    public void damageCar(float damage)
    {
        if (_currentArmor <= 0f)
        {
            return;
        }

        _currentArmor -= damage;
        
        particles.CreateFireworks(1, transform.position, 4, 0f);

        if (_currentArmor < 30f && sparks < 8)
        {
            sparks = 8;
        }

        if (_currentArmor < 5f)
        {
            _currentArmor = 0f;
            AddExplosion(12);

            particles.CreateFireworks(1, transform.position, 32, 0f);
        }
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        // Impact sparks run for 16 steps from the contact point. The car loses 20% of its
        // velocity, and non-drones take damage equal to half their speed.
        sparks = 16;

        Vector2 pos = collision.GetContact(0).point;
        sparkOffset = new Vector3(pos.x, pos.y, 0) - transform.position;

        rigidBody.velocity = rigidBody.velocity * 0.8f;

        if (this.isDrone)
        {
            return;
        }

        damageCar(_currentSpeed * 0.5f);
    }

    void OnCollisionStay2D(Collision2D collision)
    {
        // Continued contact refreshes the sparks every physics step and drains 15% of the current
        // speed as damage each step, with no loss of speed.
        sparks = 16;

        Vector2 pos = collision.GetContact(0).point;
        sparkOffset = new Vector3(pos.x, pos.y, 0) - transform.position;

        if (this.isDrone)
        {
            return;
        }

        damageCar(_currentSpeed * 0.15f);
    }

    void OnTriggerStay2D(Collider2D collider)
    {
    }

    void OnTriggerEnter2D(Collider2D collider)
    {
    }
}
