/*
 * Draws a dotted aiming guide from particles laid along the active shooter's simulation path while
 * the BJORN or EVIL_BJORN master power is active. Update checks the board manager each frame and
 * passes the path to UpdatePath. On its first call UpdatePath runs Init, which spawns the particle
 * system as a child and gives each particle slot a path index and a random jitter. After that,
 * each call emits or retires particles so their count matches the path length, then moves each
 * live particle onto its point.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GuideEmitter : MonoBehaviour {
	public GameObject particleSystemPrefab;

	private ParticleSystem.Particle[] _particles;
	private ParticleOffset[] _particleOffsets; // each particle has an offset from the center of the dotted path. It's a side effect of being able to generate particles based on the sim path only.
	protected ParticleSystem _masterPowerParticles;
	
	// inspector settings
	public int maxParticles = 100;
	public float pathWidth = 0.3f;
	public float particleSpacing = 1.0f;
	public float particlesZOffset = 0.5f;
	
	/// <summary>
	/// Slot i gets path index floor((i+1) * particleSpacing) and an x/y jitter between -pathWidth/2
	/// and +pathWidth/2. With spacing 1.5 the first indices are 1, 3, 4, 6.
	/// </summary>
	private void Init() {
		_masterPowerParticles = ((GameObject) Instantiate(particleSystemPrefab)).particleSystem;
		Transform t = _masterPowerParticles.transform;
		t.parent = transform;
		
		Vector3 pos = t.position;
		pos.z = transform.position.z + particlesZOffset;
		t.position = pos;

		_masterPowerParticles.maxParticles = maxParticles;
		
		_particles = new ParticleSystem.Particle[maxParticles];
		_particleOffsets = new ParticleOffset[maxParticles];

		float offsetRange = pathWidth * 0.5f;
		float simPathIndex = 0;

		for (int i = 0; i < maxParticles; i++) {
			simPathIndex += particleSpacing;
			ParticleOffset offs = _particleOffsets[i];
			offs.simulationPathIndex = (int) Math.Floor(simPathIndex);

			offs.offset.x = UnityEngine.Random.value * pathWidth - offsetRange;
			offs.offset.y = UnityEngine.Random.value * pathWidth - offsetRange;
			
			// Writing the local copy back keeps the change in the array even when ParticleOffset
			// is a value type.
			_particleOffsets[i] = offs;
		}
	}

	// Update is called once per frame
	protected void Update() {
		if (Managers.boardManager.IsMasterPowerActive(MasterPowersManager.MasterPowerID.BJORN) ||
			Managers.boardManager.IsMasterPowerActive(MasterPowersManager.MasterPowerID.EVIL_BJORN)) {
			// bjorn writes directly to the particle emitter instead of offloading the job to the guide renderer.
			List<SexyVector2> simulationPath = Managers.objectRegistry.activeShooter.GetSimulationPath();
			
			if (simulationPath != null) {
				UpdatePath(simulationPath, 0.3f);
			}
		}
	}
	
	public void UpdatePath(List<SexyVector2> simulationPath, float masterPowerGuideWidth) {
		if (_masterPowerParticles == null) { // lazy initialization
			Init();
		}

		// One particle per particleSpacing path points, capped at maxParticles; a 50-point path
		// with spacing 1.5 gives floor(33.3) = 33.
		int numParticles = Math.Min(maxParticles, (int) Math.Floor(simulationPath.Count / particleSpacing));
		int priorParticleCount = _masterPowerParticles.particleCount;
		
		if (numParticles > priorParticleCount) {
			_masterPowerParticles.Emit(numParticles - priorParticleCount);
		}

		int activeParticles = _masterPowerParticles.GetParticles(_particles);

		int particlesToMove = Math.Min(activeParticles, numParticles);

		// 1. set position of active particles
		for (int i = 0; i < particlesToMove; ++i) {
			ParticleOffset offset = _particleOffsets[i];

			// With positive spacing the slot indices grow with i, so once one slot points past the
			// path's end, all later slots do too.
			if (offset.simulationPathIndex >= simulationPath.Count) {
				break;
			}

			ParticleSystem.Particle particle = _particles[i];
			Vector3 vec = particle.position;
			SexyVector2 guidePath = simulationPath[offset.simulationPathIndex];

			vec.x = guidePath.x + offset.offset.x;
			vec.y = guidePath.y + offset.offset.y;

			// The write goes into the buffer because particle is a struct copy; z keeps whatever
			// the particle already had.
			_particles[i].position = vec;
		}

		// 2. remove remaining
		int remainingParticles = activeParticles - numParticles;
		for (int i = 0; i < remainingParticles; ++i) {
			// Particles past the needed count get a negative lifetime, so the system drops them
			// when the buffer is written back below.
			_particles[numParticles + i].lifetime = -1;
		}

		_masterPowerParticles.SetParticles(_particles, activeParticles);
	}
};
