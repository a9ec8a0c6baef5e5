using UnityEngine;

[System.Serializable]
public class Bullet {

	public GameObject gameObject;
	public Rigidbody2D rigidBody;
	public float timeAlive;
	public Vector3 direction = Vector3.zero;
	public float speed = 300;
	public float timeToLive = 4;

	public static Bullet Create(Vector3 pos, Vector3 direction) {
		Bullet bullet = BulletManager.Instance.RequestBullet ();
		bullet.gameObject.transform.position = pos;
		// Normalized so the launch velocity in Update is always speed units per second regardless
		// of the caller's vector length.
		bullet.direction = direction.normalized;
		return bullet;
	}
		
	/// <summary>
	/// Resets pooled state so a reused bullet gets a full four seconds of life again.
	/// </summary>
	public void Init () {
		timeAlive = 0;
		timeToLive = 4;
		speed = 300;
	}
	
	public void Update (float delta) {
		// Velocity is only set while the body is at rest, so any later push or collision that
		// changes it is kept.
		if (rigidBody.velocity == Vector2.zero) {
			rigidBody.velocity = direction * speed;
		}

		this.timeAlive += delta;
		// A timeToLive of zero means the bullet never expires.
		if (timeToLive != 0 && this.timeAlive > timeToLive) {
			BulletManager.Instance.ExpireBullet (this);
			return;
		}
	}
}
