/*
 * Replaces particles with mesh objects. Each frame it reads the live particles from the sibling
 * ParticleSystem, spawns a random prefab for each particle index that is not yet linked, and
 * moves, rotates and scales objects that are already linked. Each spawned object is tracked in
 * linker by particle index for lookup and in emittedObjects for expiry. Both collections are
 * cleared together when an object's stored lifetime passes or the component is disabled.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(ParticleSystem))]
public class ParticleSystemMeshEmitter : MonoBehaviour {
	
	// transform of each particle
	[System.Serializable]
	struct PSEmittedMesh
	{
		public int id;
		public Transform go;
		public float spawnTime;
		public float lifeTime;
	}
	
	private ParticleSystem mSystem;
	private Transform mTransform;
	private ParticleSystem.Particle[] mParticles;
	
	public GameObject[] prefabs;
	public Color[] prefabColors = new Color[]{Color.white};
	public Texture2D[] prefabTextures = new Texture2D[0];
	public Vector3 faceParticleRotation = new Vector3(1.0f, 1.0f, 1.0f);
	private Dictionary<int, PSEmittedMesh> linker = new Dictionary<int, PSEmittedMesh>();
	private List<PSEmittedMesh> emittedObjects = new List<PSEmittedMesh>();
	
	void Awake()
	{
		// assign our ParticleSystem and Transform and array
		mSystem = GetComponent<ParticleSystem>();
		mTransform = transform;
		// Sized to maxParticles so GetParticles can copy every live particle in one call.
		mParticles = new ParticleSystem.Particle[mSystem.maxParticles];
	}
	
	void Update()
	{
		// destroy meshes whose lifetime has run out
		for(int i = emittedObjects.Count - 1; i >= 0; i--)
		{
			// Expiry uses the lifetime copied from the particle at spawn, and the loop runs
			// backwards so RemoveAt does not shift entries that have not been visited yet.
			if(Time.time - emittedObjects[i].spawnTime > emittedObjects[i].lifeTime)
			{
				PSEmittedMesh mesh = emittedObjects[i];
				Destroy(mesh.go.gameObject);
				linker.Remove(emittedObjects[i].id);
				emittedObjects.RemoveAt(i);
			}
		}
		// create a local arraw of particles and store the amount of particles that were exported
		int count = mSystem.GetParticles(mParticles);
		// loop through all the particles
		for(int i = 0; i < count; i++)
		{
			Vector3 pos = Vector3.zero;
			// Each Euler axis is the particle rotation scaled by the matching component, so
			// rotation 30 with (1, 0, 1) gives Euler(30, 0, 30).
			Quaternion rot = Quaternion.Euler(mParticles[i].rotation * faceParticleRotation.x, mParticles[i].rotation * faceParticleRotation.y, mParticles[i].rotation * faceParticleRotation.z);
			if(mSystem.simulationSpace == ParticleSystemSimulationSpace.World)
			{
				// World space positions are used directly; local ones are converted through
				// this transform.
				pos = mParticles[i].position;
			}
			else
			{
				pos = mTransform.TransformPoint(mParticles[i].position);
			}
			if(!linker.ContainsKey(i))
			{
				int prefab = Random.Range(0, prefabs.Length);
				PSEmittedMesh mesh = new PSEmittedMesh()
				{
					id = i,
					lifeTime = mParticles[i].lifetime,
					spawnTime = Time.time,
					go = ((GameObject)Instantiate(prefabs[prefab], pos, rot)).transform,
				};
				mesh.go.localScale = Vector3.one * mParticles[i].size;
				// Colours and textures are picked by prefab index modulo their array length, so
				// prefab 3 with two colours uses colour 1.
				Color32 c = prefabColors[prefab%prefabColors.Length];
				MeshFilter mf = mesh.go.GetComponent<MeshFilter>();
				// A shader with _GlobalLight_Color gets the colour as a material colour; otherwise
				// it is written into every vertex of the mesh.
				if(mf.GetComponent<MeshRenderer>().material.HasProperty("_GlobalLight_Color"))
				{
					mf.GetComponent<MeshRenderer>().material.SetColor("_GlobalLight_Color", c);
				}
				else
				{
					Color32[] cols = new Color32[mf.mesh.vertexCount];
					for(int t = 0; t < cols.Length; t++)
						cols[t] = c;
					mf.mesh.colors32 = cols;
				}
				if(prefabTextures != null && prefabTextures.Length > 0)
				{
					Texture2D tex = prefabTextures[prefab%prefabTextures.Length];
					Renderer rend = mf.GetComponent<Renderer>();
					if(rend != null && rend.material != null)
						rend.material.mainTexture = tex;
					else
					{
						MeshRenderer mr = mf.GetComponent<MeshRenderer>();
						if(mr != null && mr.material != null)
						{
							mr.material.mainTexture = tex;
						}
					}
				}
				linker.Add(i, mesh);
				emittedObjects.Add(mesh);
			}
			else
			{
				// PSEmittedMesh is a struct, so these are copies, but go is a Transform reference
				// and the changes reach the scene object.
				PSEmittedMesh mesh = linker[i];
				mesh.go.position = pos;
				PSEmittedMesh psm = linker[i];
				psm.go.rotation = rot;
				linker[i].go.localScale = Vector3.one * mParticles[i].size;

			}
		}
	}

	private void OnDisable()
	{
		for(int i = emittedObjects.Count - 1; i >= 0; i--)
		{
			PSEmittedMesh em = emittedObjects[i];
			if(em.go)
				Destroy(emittedObjects[i].go.gameObject);
		}
		emittedObjects.Clear();
		linker.Clear();
	}
}
