/*
 * Extension methods that reduce any Collider to a center point, a single radius and a volume.
 * Sphere, capsule and box colliders are read from their own shape fields, and every other collider
 * type falls back to its world-space bounding box.
 */
using UnityEngine;

namespace ExtensionMethods
{
	public static class ColliderExtension
	{
		/// <summary>
		/// Sphere, capsule and box centers come from the collider's local center field, while other
		/// colliders return bounds.center, which Unity gives in world space.
		/// </summary>
		public static Vector3 Center(this Collider c)
		{
			if (c is SphereCollider)
			{
				return (c as SphereCollider).center;
			}
			else if (c is CapsuleCollider)
			{
				return (c as CapsuleCollider).center;
			}
			else if (c is BoxCollider)
			{
				return (c as BoxCollider).center;
			}

			return c.bounds.center;
		}

		/// <summary>
		/// Capsules and boxes return the cube root of a volume-like product and ignore transform
		/// scale. For example, a 2x2x2 box gives the cube root of 8, which is 2, halved to 1.
		/// </summary>
		public static float Radius(this Collider c)
		{
			if (c is SphereCollider)
			{
				return (c as SphereCollider).radius;
			}
			else if (c is CapsuleCollider)
			{
				CapsuleCollider cap = c as CapsuleCollider;
				return Mathf.Pow(cap.radius * cap.radius * cap.height * 0.5f, 1.0f / 3.0f);
			}
			else if (c is BoxCollider)
			{
				BoxCollider box = c as BoxCollider;
				return Mathf.Pow(box.size.x * box.size.y * box.size.z, 1.0f / 3.0f) * 0.5f;
			}

			return Mathf.Pow(c.bounds.size.x * c.bounds.size.y * c.bounds.size.z, 1.0f / 3.0f) * 0.5f;
		}

		/// <summary>
		/// A sphere of radius 1 returns 4.18879, and a 2x2x2 box returns 8 * 0.5235988, which is
		/// the same value.
		/// </summary>
		public static float Volume(this Collider c)
		{
			if (c is SphereCollider)
			{
				SphereCollider sphere = c as SphereCollider;
				return sphere.radius * sphere.radius * sphere.radius * 4.18879f;
			}
			else if (c is CapsuleCollider)
			{
				CapsuleCollider cap = c as CapsuleCollider;
				return cap.radius * cap.radius * cap.height * 2.094395f;
			}
			else if (c is BoxCollider)
			{
				BoxCollider box = c as BoxCollider;
				return box.size.x * box.size.y * box.size.z * 0.5235988f;
			}

			return c.bounds.size.x * c.bounds.size.y * c.bounds.size.z * 0.5235988f;
		}

	}
}
