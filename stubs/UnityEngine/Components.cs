// Stand-in for Unity's renderers, particles, animation and audio components (engine not rebuilt): they keep
// the values the game sets and show or play nothing.
using System;

namespace UnityEngine
{
	public class Renderer : Component
	{
		public bool enabled { get; set; } = true;
		public Material material { get; set; } = new Material();
		public Bounds bounds => new Bounds(transform.position, Vector3.zero);
	}

	public class MeshRenderer : Renderer { }

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
	}

	public class TrailRenderer : Renderer
	{
		public float time { get; set; }
	}

	public class ParticleSystem : Component
	{
		public Color startColor { get; set; }
		public float startSize { get; set; }
		public float startLifetime { get; set; } = 5f;
		public float startSpeed { get; set; }
		public float emissionRate { get; set; }
		public float duration { get; set; } = 5f;
		public bool isPlaying { get; private set; }
		public void Play() => Play(true);
		public void Play(bool withChildren) => isPlaying = true;
		public void Stop() => isPlaying = false;
		public void Emit(int count) { }
		public void Clear() { }
	}

	public class Animation : Behaviour
	{
		// No clips are imported: every state is missing, as for an Animation without that clip.
		public AnimationState this[string name] => null;
		public bool Play() => false;
	}

	public sealed class AnimationState
	{
		public float time { get; set; }
		public float length { get; set; }
	}

	public class AudioSource : Behaviour
	{
		public float pitch { get; set; }
		public float volume { get; set; }
		public void Play() { }
		public void Stop() { }
	}

	public class Camera : Behaviour
	{
		// Screen and world coincide: a screen point is the world point with the same coordinates.
		public Vector3 ScreenToWorldPoint(Vector3 position) => position;
	}
}
