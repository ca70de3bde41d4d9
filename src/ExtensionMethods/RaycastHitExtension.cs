/*
 * Builds a 4x4 frame at a raycast hit, with columns for tangent, normal, binormal and position.
 * For a MeshCollider hit it looks up the struck triangle's vertex indices in per-mesh arrays
 * cached in a static dictionary. It then blends UV, tangent and normal with the hit's barycentric
 * weights and moves them to world space. For other hits it derives the axes from the hit normal
 * and world up. Cached meshes stay in the cache until ClearMeshCache is called.
 */
using UnityEngine;
using System.Collections.Generic;


namespace ExtensionMethods
{
	public static class RaycastHitExtension
	{
		/// <summary>
		/// Shared scratch buffer for the three vertex indices of the hit triangle; every Frame call
		/// overwrites it.
		/// </summary>
		private static int[] iCache = new int[3];

		private struct CachedMeshData
		{
			public int[] triangles;
			public Vector4[] tangents;
			public Vector3[] normals;
			public Vector2[] texCoords;

			public CachedMeshData(int[] triangles, Vector4[] tangents, Vector3[] normals, Vector2[] texcoords)
			{
				this.triangles = triangles;
				this.tangents = tangents;
				this.normals = normals;
				this.texCoords = texcoords;
			}
		}


		/// <summary>
		/// Keyed by Mesh so that each mesh's arrays are fetched from Unity once and reused on later
		/// hits.
		/// </summary>
		private static Dictionary<Mesh, CachedMeshData> cachedMeshDictionary = new Dictionary<Mesh, CachedMeshData>();

		public static void ClearMeshCache()
		{
			cachedMeshDictionary = new Dictionary<Mesh, CachedMeshData>();
		}

		public static Matrix4x4 Frame(this RaycastHit hit)
		{
			Vector3 tangent,
				binormal,
				normal;

			Matrix4x4 m = Matrix4x4.identity;

			MeshCollider mc = hit.collider as MeshCollider;
			int tri = hit.triangleIndex;
			Vector3 bary = hit.barycentricCoordinate;
			Vector2 uvHitLocation = Vector2.zero;

			bool flipCoordinates = false;

			if (hit.transform != null)
			{
				Vector3 scale = hit.transform.localScale;
				// A negative x scale mirrors the mesh and reverses triangle winding, so below the
				// second and third indices are swapped and the tangent and binormal columns are
				// negated.
				flipCoordinates = scale.x < 0;
			}

			if (mc != null && mc.sharedMesh != null && tri >= 0)
			{
				Mesh mesh = mc.sharedMesh;

				CachedMeshData meshData;

				if (!cachedMeshDictionary.TryGetValue(mesh, out meshData))
				{
					meshData = new CachedMeshData(mesh.triangles, mesh.tangents, mesh.normals, mesh.uv);
					cachedMeshDictionary.Add(mesh, meshData);
				}

				if (flipCoordinates == true)
				{
					if (meshData.triangles.Length > tri * 3)
					{
						iCache[0] = meshData.triangles[tri * 3];
					}
					if (meshData.triangles.Length > tri * 3 + 2)
					{
						iCache[1] = meshData.triangles[tri * 3 + 2];
					}
					if (meshData.triangles.Length > tri * 3 + 1)
					{
						iCache[2] = meshData.triangles[tri * 3 + 1];
					}
				}
				else
				{
					if (meshData.triangles.Length > tri * 3)
					{
						iCache[0] = meshData.triangles[tri * 3];
					}
					if (meshData.triangles.Length > tri * 3 + 2)
					{
						iCache[1] = meshData.triangles[tri * 3 + 1];
					}
					if (meshData.triangles.Length > tri * 3 + 1)
					{
						iCache[2] = meshData.triangles[tri * 3 + 2];
					}
				}

				// Barycentric blend: with bary (0.2, 0.3, 0.5), each result is 0.2 of the first
				// vertex's value plus 0.3 of the second plus 0.5 of the third.
				uvHitLocation = meshData.texCoords[iCache[0]] * bary.x +
				meshData.texCoords[iCache[1]] * bary.y +
				meshData.texCoords[iCache[2]] * bary.z;

				// The Vector4 tangent sum is narrowed to a Vector3, which drops its w component.
				tangent = meshData.tangents[iCache[0]] * bary.x +
				meshData.tangents[iCache[1]] * bary.y +
				meshData.tangents[iCache[2]] * bary.z;

				normal = meshData.normals[iCache[0]] * bary.x +
				meshData.normals[iCache[1]] * bary.y +
				meshData.normals[iCache[2]] * bary.z;

				Matrix4x4 transform = hit.collider.transform.localToWorldMatrix;
				normal = transform.MultiplyVector(normal);
				normal = normal.normalized;

				tangent = transform.MultiplyVector(tangent);
				tangent = tangent.normalized;

				if (tangent.z < 0)
				{
					Debug.developerConsoleVisible = Debug.developerConsoleVisible;
				}
				else
				{
					Debug.developerConsoleVisible = Debug.developerConsoleVisible;
				}

				if (tangent.x < 0)
				{
					Debug.developerConsoleVisible = Debug.developerConsoleVisible;
				}
				else
				{
					Debug.developerConsoleVisible = Debug.developerConsoleVisible;
				}

				binormal = Vector3.Cross(tangent, normal);
			}
			else
			{
				normal = hit.normal;
				// If the hit normal points straight up or down, this cross product is zero, so the
				// binormal and tangent both come out zero.
				binormal = Vector3.Cross(normal, Vector3.up).normalized;
				tangent = Vector3.Cross(normal, binormal);
			}

			if (flipCoordinates == true)
			{
				m.SetColumn(0, -tangent);
				m.SetColumn(1, normal);
				m.SetColumn(2, -binormal);
				// The position column is offset along the binormal by the blended u coordinate;
				// for non-mesh hits that coordinate stays zero, so the position is just hit.point.
				m.SetColumn(3, hit.point - binormal * uvHitLocation.x);
			}
			else
			{
				m.SetColumn(0, tangent);
				m.SetColumn(1, normal);
				m.SetColumn(2, binormal);
				m.SetColumn(3, hit.point + binormal * uvHitLocation.x);
			}
			// SetColumn with a Vector3 leaves w at 0, so m33 is set back to 1 to keep the matrix
			// an affine transform.
			m.m33 = 1.0f;
			return m;
		}

	}
}
