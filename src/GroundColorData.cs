using UnityEngine;

public class GroundColorData : VertexColorSub
{
		#if UNITY_EDITOR
		public bool reEvaluate = false;

		public override void UpdateEditor ()
		{
				reEvaluate = true;
				base.UpdateEditor ();
		}

		#endif

		public string ChannelKey;
		public string MaskKey;
		public string MaterialName;
		public string ReadKeyBase,ReadKeyGreen,ReadKeyRed,ReadKeyMask;

		string CurrentKey;
		int Current;

		void Awake ()
		{
				DoUv = false;
				ReEvaluete ();
		}

		public void HandleTexturesInner (ColorDataManager.Item i, Renderer mr, bool SetMaterial)
		{
				if (!mr)
						return;
				if (!i.HasTexture)
						return;
				if (SetMaterial) {
						mr.sharedMaterial =	InstanceMaterial = MaterialManager.GetItem (MaterialRef, ReadKey, this, out InstanceMaterialKey);
				}
				if (!InstanceMaterial) {
						return;
				}
				if (debug)
						Debug.Log (InstanceMaterialKey);

				string[] Names = i.AtlasLookup.Split ('_');

				AtlasManager.GetData (ref Names [0], ref Names [1], (t, ai) => {
						if (t == null || ai == null)
								return;
						mr.sharedMaterial.SetTexture ("_Atlas", t);

						if (i.LastFullNameSearch.Contains ("Base")) {
								mr.sharedMaterial.SetVector ("_Base", new Vector4 (ai.Size.x, ai.Size.y, ai.Size.width, ai.Size.height));
						} else if (i.LastFullNameSearch.Contains ("Green")) {
								mr.sharedMaterial.SetVector ("_Green", new Vector4 (ai.Size.x, ai.Size.y, ai.Size.width, ai.Size.height));

						} else if (i.LastFullNameSearch.Contains ("Red")) {
								mr.sharedMaterial.SetVector ("_Red", new Vector4 (ai.Size.x, ai.Size.y, ai.Size.width, ai.Size.height));

						} else if (i.LastFullNameSearch.Contains ("Mask")) {
								mr.sharedMaterial.SetVector ("_Mask", new Vector4 (ai.Size.x, ai.Size.y, ai.Size.width, ai.Size.height));

						}
				});

		}

		public override void SetMesh (Mesh m)
		{
				if (!gameObject) {
						AsyncMeshLoader.ReleaseMesh (MeshRefPath, AsyncMeshLoader.FromSub (this));
						return;
				}
				var mf = GetComponent<MeshFilter> ();
				if (!mf) {
						AsyncMeshLoader.ReleaseMesh (MeshRefPath, AsyncMeshLoader.FromSub (this));
						return;
				} else
						mf.sharedMesh = m;
				m = mf.mesh;
				
				#region UV_GE_HACK
				var uv = m.uv;
				var V = m.vertices;

				Vector3 p;
				for (int u = 0; u < uv.Length; u++) {
						p = transform.TransformPoint (V [u]) / 48;
						uv [u].x = p.x;
						uv [u].y = p.z; 
				}
				m.uv2 = uv;
				#endregion

				base.SetMesh (m);

		}

		public override void OnUpdate ()
		{
				#if UNITY_EDITOR
				if (reEvaluate)
						ReEvaluete ();
				reEvaluate = false;
				#endif
		}

		void DoInnerKey (ref string key, string Initial, string FallBack, bool DoMesh)
		{
				if (!string.IsNullOrEmpty (ForcedName))
						key = ForcedName + "_" + Initial;
				else
						key += "_F" + CurrentFlavor + "_" + Initial;

				if (debug)
						Debug.Log (CurrentFlavor); 
				ColorDataManager.Item d;
				if (ColorDataManager.GetItem (key, out d, out key)) {
						Sub (key);
						SetItemDataInner (d, DoMesh);
				} else {
						if (debug)
								Debug.Log ("Could not find " + key);
						key = FallBack;
						if (ColorDataManager.GetItem (key, out d, out key)) {
								Sub (key);
								SetItemDataInner (d, DoMesh);
						} else {
								SetItemDataInner (new ColorDataManager.Item ("Not Found"), DoMesh);
								if (debug)
										Debug.Log ("Could not find " + key);
						}
				}
		}

		void SetItemDataInner (ColorDataManager.Item i, bool DoMesh)
		{
				CurrentItem = i;

				if (!MaterialRef
				    || string.IsNullOrEmpty (i.AtlasLookup) && string.IsNullOrEmpty (TextureName)
				    || string.IsNullOrEmpty (MeshRefPath))
						return;
		
				if (DoMesh)
						SetMeshColor ();
				var mr = GetComponent<Renderer> ();
				if (mr)
						HandleTexturesInner (i, mr, DoMesh);
				if (debug)
						Debug.Log (i.LastFullNameSearch + ":" + i.HasColor + ":" + i.HasTexture + ":" + mr + ":" + (mr ? mr.sharedMaterial : null), this);
		}

		void ReEvaluete ()
		{
				string baseKey = "L" + LandID;

				UnSub (ReadKeyBase);
				ReadKeyBase = baseKey;
				DoInnerKey (ref ReadKeyBase, "GroundData_Base", baseKey + "_F0_GroundData_Base", true);

				UnSub (ReadKeyGreen);
				ReadKeyGreen = baseKey;
				DoInnerKey (ref ReadKeyGreen, "GroundData_Green", baseKey + "_F0_GroundData_Green", false);

				UnSub (ReadKeyRed);
				ReadKeyRed = baseKey;
				DoInnerKey (ref ReadKeyRed, "GroundData_Red", baseKey + "_F0_GroundData_Red", false);

				UnSub (MaskKey);
				MaskKey = baseKey;
				DoInnerKey (ref MaskKey, "GroundData_Mask", baseKey + "_F0_GroundData_Mask", false);


		}
}
