// Stand-in for the engine's particle systems, old particle emitters and animators (UnityEngine): emitted particles kept as data and counted until their lifetime is over.
using System.Collections.Generic;

namespace UnityEngine {
	public class ParticleSystem : Component {
		public struct Particle {
			internal float die; // Time.time at which the particle is gone
			public Vector3 position, velocity;
			public float startSize, startLifetime;
			public Color32 startColor;
			public float remainingLifetime { get { return die - Time.time; } set { die = Time.time + value; } }
		}
		public struct EmitParams {
			internal bool hasPosition, hasVelocity;
			Vector3 pos, vel;
			public Vector3 position { get { return pos; } set { pos = value; hasPosition = true; } }
			public Vector3 velocity { get { return vel; } set { vel = value; hasVelocity = true; } }
		}

		readonly List<Particle> live = new List<Particle>();
		bool? playing; // null until Play/Stop: then it plays as playOnAwake says
		public bool playOnAwake = true, enableEmission = true;
		public Color startColor = new Color(1f, 1f, 1f, 1f);
		public float startLifetime = 5f, startSize = 1f, startSpeed = 5f, emissionRate = 10f;
		public int maxParticles = 1000;

		public bool isPlaying { get { return playing ?? playOnAwake; } }
		public int particleCount { get { live.RemoveAll(p => p.die <= Time.time); return live.Count; } }
		public void Play() { playing = true; }
		public void Stop() { playing = false; }
		// Alive while playing or while any emitted particle lives.
		public bool IsAlive() { return isPlaying || particleCount > 0; }

		// New particles start at the system's position, moving along its forward axis at startSpeed.
		public void Emit(int count) { Emit(new EmitParams(), count); }
		public void Emit(EmitParams emitParams, int count) {
			for (int i = 0; i < count && particleCount < maxParticles; i++)
				live.Add(new Particle {
					position = emitParams.hasPosition ? emitParams.position : transform.position,
					velocity = emitParams.hasVelocity ? emitParams.velocity : transform.forward * startSpeed,
					startSize = startSize, startLifetime = startLifetime, startColor = startColor, die = Time.time + startLifetime });
		}
		public int GetParticles(Particle[] particles) {
			int n = Mathf.Min(particleCount, particles.Length);
			live.CopyTo(0, particles, 0, n);
			return n;
		}
		public void SetParticles(Particle[] particles, int size) {
			live.Clear();
			for (int i = 0; i < size && i < particles.Length; i++) if (particles[i].die > Time.time) live.Add(particles[i]);
		}
	}

	public class ParticleSystemRenderer : Renderer {
		public float lengthScale = 2f, velocityScale;
	}

	public struct ParticleCollisionEvent {
		public Vector3 intersection, normal, velocity;
	}

	// The engine's older particle emitter: particles live for their given energy in seconds.
	public class ParticleEmitter : Component {
		readonly List<ParticleSystem.Particle> live = new List<ParticleSystem.Particle>();
		public float minEnergy = 3f, maxEnergy = 3f, minSize = 0.1f, maxSize = 0.1f;
		public bool emit = true;
		public int particleCount { get { live.RemoveAll(p => p.die <= Time.time); return live.Count; } }
		public void Emit(Vector3 pos, Vector3 velocity, float size, float energy, Color color) {
			live.Add(new ParticleSystem.Particle { position = pos, velocity = velocity, startSize = size, startLifetime = energy, startColor = color, die = Time.time + energy });
		}
	}

	public class ParticleAnimator : Component {
		public Color[] colorAnimation = { new Color(1f, 1f, 1f, 1f), new Color(1f, 1f, 1f, 1f), new Color(1f, 1f, 1f, 1f), new Color(1f, 1f, 1f, 1f), new Color(1f, 1f, 1f, 1f) };
	}
}
