using UnityEngine;

/// <summary>
/// Scene-wide particle owner; Instance stays null until Start runs.
/// </summary>
public class Particles : MonoBehaviour
{
	static Particles instance = null;
	public static Particles Instance
	{
		get { return instance; }
	}

	ParticleManager p = new ParticleManager();
	public ParticleManager ParticleManager
	{
		get { return p; }
	}

	// Use this for initialization
	void Start()
	{
		instance = this;
		this.p.Init();
	}

	void FixedUpdate()
	{
		this.p.UpdateParticles( Time.deltaTime );
	}
}
