/*
 * Trigger on the track that reacts to cars: speed pads boost, round pickups add score and are
 * destroyed, item pickups apply an upgrade. Pads and item pickups disable themselves for a time
 * that FixedUpdate counts down.
 */
using UnityEngine;

public class TrackObject : MonoBehaviour {

	public Vector3 outer, inner, side, forward;
	public float angle;
	public string type;
	public int item = 0;

	public bool disabled = false;
	private float disabledTime = 3.0f;

	/// <summary>
	/// Created on the first ShapeObject access from the shape template named by type, then reused.
	/// </summary>
	PixelShapes.ShapeObject obj = null;

	public TrackSegment segment;

	public void SetFromTrackPoint(TrackPoint p) {
		this.transform.position = p.point;
		this.inner = p.innerTrack;
		this.outer = p.outerTrack;
		this.side = p.sideDir;
		this.forward = p.carDir;
		// Z Euler angle of the rotation from up onto forward; forward (1, 0, 0) gives 270.
		angle = Quaternion.FromToRotation(Vector3.up, forward).eulerAngles.z;
	}


	public PixelShapes.ShapeObject ShapeObject {
		get {
			if (obj == null) {
				obj = new PixelShapes.ShapeObject();
				obj.SetFromTemplate(PixelShapes.Instance().GetShapeObject(type));
			}			
			return obj;
		}
	}
	
	void OnTriggerEnter2D(Collider2D collider) {
		
		if (disabled) {
			return;
		}
		
		if (collider.tag == "car") {

			RaceCar rc = collider.gameObject.GetComponent<RaceCar>();

			// Only cars whose segment id is within one of this object's segment trigger: ids 4 and
			// 6 give d * d = 4 and are ignored.
			float d = rc.trackPosition.segment.id - segment.id;
			if ((d * d) > 1) {
				// Car is driving ahead of this point or something, don't trigger.
				return;
			}

			if (type == "speed_pad") {
				rc.boostUp();
				Disable(2.0f);	

				rc.particles.CreateFireworks(1, this.transform.position, 24, 0);
				return;
			}

			if (type == "item_pickup_round") {
				rc.particles.CreateFireworks(1, this.transform.position, 12, 0);
				rc.Score(25.0f, true);
				ObjectDestroy();
			}

			if (type == "item_pickup") {
				rc.Upgrade(item, false);

				Disable(3.0f);

				rc.particles.CreateFireworks(1, this.transform.position, 12, 0);
				Particle p = rc.particles.CreateParticle(0, this.transform.position, 0, TextureDraw.Palette16.Instance.yellow, 0.1f, 0);
				p.InterpolateRadius(0.85f);
				p.InterpolateColor(new Color(0, 0, 0, 0));
				p.ttl = 0.35f;

				return;
			}
		}
	}

	void ObjectDestroy() {
		this.gameObject.transform.parent = null;
		Destroy(this.gameObject);
	}

	void Disable(float t) {
		disabled = true;
		disabledTime = t;
	}

	/// <summary>
	/// Time.deltaTime gives the fixed step here; the object is enabled again once the remaining
	/// time drops below zero.
	/// </summary>
	void FixedUpdate() {
		if(disabled) {
			disabledTime -= Time.deltaTime;
			if(disabledTime < 0) {
				disabledTime = 0;
				disabled = false;
			}
		}
	}
}
