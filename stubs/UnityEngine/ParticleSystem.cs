// Stand-in for UnityEngine.ParticleSystem: keeps its settings and a list of particles (Emit adds them at the
// transform's position, SetParticles keeps those still alive); nothing moves or ages them, nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        public struct Particle
        {
            public Vector3 position { get; set; }
            public float lifetime { get; set; }
        }

        private readonly List<Particle> _particles = new List<Particle>();
        private int _maxParticles = 1000;

        public float duration { get; set; } = 5f;
        public float startDelay { get; set; }
        public bool loop { get; set; } = true;
        public bool enableEmission { get; set; } = true;
        public float startLifetime { get; set; } = 5f;
        public float startSpeed { get; set; } = 5f;
        public Color startColor { get; set; } = Color.white;

        public int maxParticles
        {
            get { return _maxParticles; }
            set
            {
                _maxParticles = Math.Max(0, value);
                if (_particles.Count > _maxParticles) _particles.RemoveRange(_maxParticles, _particles.Count - _maxParticles);
            }
        }

        public int particleCount { get { return _particles.Count; } }

        public void Play() { }
        public void Stop() { }
        public void Clear() { _particles.Clear(); }

        public void Emit(int count)
        {
            Vector3 pos = transform.position;
            for (int i = 0; i < count && _particles.Count < _maxParticles; i++)
            {
                Particle p = new Particle();
                p.position = pos;
                p.lifetime = startLifetime;
                _particles.Add(p);
            }
        }

        public int GetParticles(Particle[] particles)
        {
            int n = Math.Min(particles.Length, _particles.Count);
            for (int i = 0; i < n; i++) particles[i] = _particles[i];
            return n;
        }

        public void SetParticles(Particle[] particles, int size)
        {
            _particles.Clear();
            int n = Math.Min(Math.Min(size, particles.Length), _maxParticles);
            for (int i = 0; i < n; i++)
            {
                if (particles[i].lifetime > 0f) _particles.Add(particles[i]);
            }
        }
    }
}
