// Stand-in for the Unity engine's physics, cameras and renderers (UnityEngine): colliders are
// world boxes (scaled, axis-aligned), a renderer is visible in front of a camera within its far clip.
using System;
using System.Linq;

namespace UnityEngine
{
	public struct Bounds
	{
		public Vector3 center;
		public Vector3 extents;

		public Bounds(Vector3 center, Vector3 extents) { this.center = center; this.extents = extents; }

		public bool Intersects(Bounds other)
		{
			return Math.Abs(center.x - other.center.x) <= extents.x + other.extents.x
				&& Math.Abs(center.y - other.center.y) <= extents.y + other.extents.y
				&& Math.Abs(center.z - other.center.z) <= extents.z + other.extents.z;
		}

		public bool IntersectRay(Ray ray, out float distance)
		{
			float near = float.NegativeInfinity, far = float.PositiveInfinity;
			float[] origin = { ray.origin.x, ray.origin.y, ray.origin.z };
			float[] direction = { ray.direction.x, ray.direction.y, ray.direction.z };
			float[] min = { center.x - extents.x, center.y - extents.y, center.z - extents.z };
			float[] max = { center.x + extents.x, center.y + extents.y, center.z + extents.z };
			for (int i = 0; i < 3; i++)
			{
				if (Math.Abs(direction[i]) < 1e-8f)
				{
					if (origin[i] < min[i] || origin[i] > max[i])
					{
						distance = 0f;
						return false;
					}
					continue;
				}
				float t1 = (min[i] - origin[i]) / direction[i], t2 = (max[i] - origin[i]) / direction[i];
				near = Math.Max(near, Math.Min(t1, t2));
				far = Math.Min(far, Math.Max(t1, t2));
			}
			distance = Math.Max(near, 0f);
			return near <= far && far >= 0f;
		}
	}

	public struct Ray
	{
		public Vector3 origin;
		public Vector3 direction;

		public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = Vector3.Normalize(direction); }
	}

	public struct RaycastHit
	{
		/// <summary>
		/// Only the collider is reported here, while Unity's RaycastHit also gives point, normal,
		/// distance and transform.
		/// </summary>
		public Collider collider;
	}

	public static class Physics
	{
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			return Engine.Raycast(ray, out hitInfo, maxDistance);
		}
	}

	public abstract class Collider : Behaviour
	{
		public abstract Bounds bounds { get; }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;

		public override Bounds bounds
		{
			get
			{
				Vector3 scale = transform.lossyScale;
				Vector3 half = Vector3.Scale(new Vector3(Math.Abs(scale.x), Math.Abs(scale.y), Math.Abs(scale.z)), size) / 2f;
				return new Bounds(transform.TransformPoint(center), half);
			}
		}
	}

	public class SphereCollider : Collider
	{
		public float radius = 0.5f;

		public override Bounds bounds
		{
			get
			{
				Vector3 scale = transform.lossyScale;
				float r = radius * Math.Max(Math.Abs(scale.x), Math.Max(Math.Abs(scale.y), Math.Abs(scale.z)));
				return new Bounds(transform.position, new Vector3(r, r, r));
			}
		}
	}

	/// <summary>
	/// The body is empty, while Unity's Renderer has members such as bounds, materials and
	/// isVisible.
	/// </summary>
	public class Renderer : Behaviour
	{
	}

	public class MeshRenderer : Renderer
	{
	}

	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;

		public static Camera main
		{
			get { return Engine.Cameras().FirstOrDefault(c => c.tag == "MainCamera"); }
		}

		internal bool Sees(Vector3 point)
		{
			float depth = Vector3.Dot(point - transform.position, transform.forward);
			return depth > nearClipPlane && depth <= farClipPlane;
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			float height = (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
			float width = height * Screen.width / Screen.height;
			Vector3 local = new Vector3((position.x / Screen.width * 2f - 1f) * width, (position.y / Screen.height * 2f - 1f) * height, 1f);
			// The ray starts at the camera position here, while Unity's ScreenPointToRay starts it
			// on the near clip plane.
			return new Ray(transform.position, transform.rotation * local);
		}
	}
}
