// A plain stand-in for Unity's engine, written for this project: a particle system that holds the
// module settings the scripts set and read (the module structs write through to the system) and
// simulates what they rely on: Play launches one particle from the system's position along its
// right axis at the start speed, under gravity, for the start lifetime; a particle that meets a
// collider on the collision layers records a collision event, sends OnParticleCollision to the
// system's object and dies. It leaves out emission rates, shapes, sub-emitters and rendering.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct ParticleCollisionEvent
    {
        public Vector3 intersection { get; internal set; }
        internal GameObject hitObject;
    }

    public class ParticleSystem : Component
    {
        MinMaxGradient startColor = Color.white;
        MinMaxCurve startSize = 1f;
        MinMaxCurve startSpeed = 5f;
        MinMaxCurve startLifetime = 5f;
        MinMaxGradient speedColor = Color.white;
        MinMaxGradient lifetimeColor = Color.white;
        MinMaxGradient trailColorOverLifetime = Color.white;
        MinMaxGradient trailColorOverTrail = Color.white;
        LayerMask collidesWith;
        [NonSerialized] bool playing;
        [NonSerialized] readonly List<Particle> particles = new List<Particle>();
        [NonSerialized] readonly List<ParticleCollisionEvent> collisionEvents = new List<ParticleCollisionEvent>();

        class Particle
        {
            internal Vector2 position;
            internal Vector2 velocity;
            internal float age;
            internal float lifetime;
        }

        public MainModule main { get { return new MainModule(this); } }
        public CollisionModule collision { get { return new CollisionModule(this); } }
        public ColorBySpeedModule colorBySpeed { get { return new ColorBySpeedModule(this); } }
        public ColorOverLifetimeModule colorOverLifetime { get { return new ColorOverLifetimeModule(this); } }
        public TrailModule trails { get { return new TrailModule(this); } }

        public void Play()
        {
            playing = true;
            // Only the constant of startSpeed and startLifetime is read here, so curves and
            // two-constant ranges change nothing, while Unity samples them for each particle.
            particles.Add(new Particle
            {
                position = transform.position,
                velocity = (Vector2)transform.right * startSpeed.constant,
                lifetime = startLifetime.constant
            });
        }

        public void Pause() { playing = false; }

        public void Stop()
        {
            playing = false;
            particles.Clear();
        }

        public int GetCollisionEvents(GameObject go, List<ParticleCollisionEvent> collisionEvents)
        {
            collisionEvents.Clear();
            foreach (ParticleCollisionEvent collisionEvent in this.collisionEvents)
            {
                if (collisionEvent.hitObject == go) collisionEvents.Add(collisionEvent);
            }
            return collisionEvents.Count;
        }

        internal void Step(float deltaTime)
        {
            if (!playing || !gameObject.activeInHierarchy) return;
            List<GameObject> hitObjects = new List<GameObject>();
            foreach (Particle particle in particles.ToArray())
            {
                particle.velocity += Physics2D.gravity * deltaTime;
                Vector2 path = particle.velocity * deltaTime;
                // Collision has no enabled switch here: any non-zero collidesWith mask makes
                // particles collide, whereas Unity also needs the collision module enabled, and it
                // is off by default.
                RaycastHit2D[] hits = collidesWith.value == 0 ? new RaycastHit2D[0] : Physics2D.RaycastAll(particle.position, path, path.magnitude, collidesWith);
                RaycastHit2D hit = Array.Find(hits, candidate => !candidate.collider.isTrigger);
                particle.position += path;
                particle.age += deltaTime;
                if (hit.collider != null)
                {
                    collisionEvents.Add(new ParticleCollisionEvent { intersection = hit.point, hitObject = hit.collider.gameObject });
                    if (!hitObjects.Contains(hit.collider.gameObject)) hitObjects.Add(hit.collider.gameObject);
                    particles.Remove(particle);
                }
                else if (particle.age >= particle.lifetime) particles.Remove(particle);
            }
            // Only the system's own object gets OnParticleCollision here, once per hit object per
            // step, while Unity also sends it to scripts on the collider that was hit; the events
            // are cleared right after, so GetCollisionEvents finds them only during these
            // messages.
            foreach (GameObject hitObject in hitObjects) EngineLoop.SendToObject(gameObject, "OnParticleCollision", hitObject);
            collisionEvents.Clear();
        }

        internal override void OnEnterScene() { Physics2D.particleSystems.Add(this); }
        internal override void OnLeaveScene() { Physics2D.particleSystems.Remove(this); }

        public struct MainModule
        {
            readonly ParticleSystem system;

            internal MainModule(ParticleSystem system) { this.system = system; }

            public MinMaxGradient startColor { get { return system.startColor; } set { system.startColor = value; } }
            public MinMaxCurve startSize { get { return system.startSize; } set { system.startSize = value; } }
            /// <summary>
            /// Write-only here, unlike Unity's startSpeed, which can also be read.
            /// </summary>
            public MinMaxCurve startSpeed { set { system.startSpeed = value; } }
            public MinMaxCurve startLifetime { get { return system.startLifetime; } set { system.startLifetime = value; } }
        }

        public struct CollisionModule
        {
            readonly ParticleSystem system;

            internal CollisionModule(ParticleSystem system) { this.system = system; }

            /// <summary>
            /// Write-only here, unlike Unity's collidesWith, which can also be read.
            /// </summary>
            public LayerMask collidesWith { set { system.collidesWith = value; } }
        }

        public struct ColorBySpeedModule
        {
            readonly ParticleSystem system;

            internal ColorBySpeedModule(ParticleSystem system) { this.system = system; }

            public MinMaxGradient color { get { return system.speedColor; } set { system.speedColor = value; } }
        }

        public struct ColorOverLifetimeModule
        {
            readonly ParticleSystem system;

            internal ColorOverLifetimeModule(ParticleSystem system) { this.system = system; }

            public MinMaxGradient color { get { return system.lifetimeColor; } set { system.lifetimeColor = value; } }
        }

        public struct TrailModule
        {
            readonly ParticleSystem system;

            internal TrailModule(ParticleSystem system) { this.system = system; }

            public MinMaxGradient colorOverLifetime { get { return system.trailColorOverLifetime; } set { system.trailColorOverLifetime = value; } }
            public MinMaxGradient colorOverTrail { get { return system.trailColorOverTrail; } set { system.trailColorOverTrail = value; } }
        }

        public struct MinMaxGradient
        {
            public Color color;
            public Color colorMin;
            public Color colorMax;
            public Gradient gradient;
            public Gradient gradientMin;
            public Gradient gradientMax;

            public MinMaxGradient(Color color) : this() { this.color = color; }

            public MinMaxGradient(Gradient gradient) : this() { this.gradient = gradient; }

            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
            public static implicit operator MinMaxGradient(Gradient gradient) { return new MinMaxGradient(gradient); }
        }

        public struct MinMaxCurve
        {
            public float constant;
            public float constantMin;
            public float constantMax;
            public AnimationCurve curve;
            public AnimationCurve curveMin;
            public AnimationCurve curveMax;
            public float curveMultiplier;

            public MinMaxCurve(float constant) : this()
            {
                this.constant = constant;
                constantMax = constant;
            }

            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }
    }
}
