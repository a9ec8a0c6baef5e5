/*
 * Gives one ParticleManager a scene-wide static handle. Start registers the instance and resets
 * the pools, and FixedUpdate advances every particle.
 */
using UnityEngine;

public class Particles : MonoBehaviour
{
	static Particles instance = null;
	public static Particles Instance
	{
		get { return instance; }
	}

	ParticleManager particleManager = new ParticleManager();
	public ParticleManager ParticleManager
	{
		get { return particleManager; }
	}

	// Use this for initialization
	void Start()
	{
		instance = this;
		this.particleManager.Init();
	}

	void FixedUpdate()
	{
		this.particleManager.UpdateParticles( Time.deltaTime );
	}
}
