// Stand-in for UnityEngine.Camera and CameraClearFlags (Unity engine): draws nothing; does Unity's perspective and orthographic projection math.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

	/// The camera looks down its +Z; screen origin is bottom-left; a screen or viewport point's z is the distance along the view axis.
	public class Camera : Behaviour
	{
		public float fieldOfView = 60f, nearClipPlane = 0.3f, farClipPlane = 1000f, orthographicSize = 5f, depth;
		public bool orthographic;
		public int cullingMask = -1;
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public Color backgroundColor = new Color(0.192f, 0.302f, 0.475f, 0f);
		public RenderTexture targetTexture;
		/// Viewport rect, 0..1.
		public Rect rect = new Rect(0f, 0f, 1f, 1f);

		static readonly List<Camera> all = new List<Camera>();

		static Camera() { StandIn.ResetSteps.Add(all.Clear); }

		protected internal override void OnStandInAdded() { if (!all.Exists(c => ReferenceEquals(c, this))) all.Add(this); }
		protected internal override void OnStandInCopied(Component original) => OnStandInAdded();
		protected internal override void OnStandInDestroyed() => all.RemoveAll(c => ReferenceEquals(c, this));

		/// The first enabled camera on an active object tagged "MainCamera".
		public static Camera main
		{
			get
			{
				all.RemoveAll(c => c == null);
				return all.Find(c => c.isActiveAndEnabled && c.CompareTag("MainCamera"));
			}
		}

		/// <summary>
		/// This is always measured against the screen size. Unity measures a camera with a
		/// targetTexture against that texture instead.
		/// </summary>
		public Rect pixelRect => new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height);
		public int pixelWidth => (int)pixelRect.width;
		public int pixelHeight => (int)pixelRect.height;
		public float aspect => pixelRect.width / pixelRect.height;

		public void Render() { }

		public Matrix4x4 worldToCameraMatrix => Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(1f, 1f, -1f)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
		public Matrix4x4 cameraToWorldMatrix => worldToCameraMatrix.inverse;
		public Matrix4x4 projectionMatrix => orthographic ? Matrix4x4.Ortho(-orthographicSize * aspect, orthographicSize * aspect, -orthographicSize, orthographicSize, nearClipPlane, farClipPlane) : Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Quaternion r = transform.rotation;
			Vector3 d = position - transform.position;
			Vector3 v = new Vector3(Vector3.Dot(d, r * Vector3.right), Vector3.Dot(d, r * Vector3.up), Vector3.Dot(d, r * Vector3.forward));
			float hy = HalfHeight(v.z);
			return new Vector3((v.x / (hy * aspect) + 1f) * 0.5f, (v.y / hy + 1f) * 0.5f, v.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			Quaternion r = transform.rotation;
			float hy = HalfHeight(position.z);
			return transform.position + r * Vector3.right * ((2f * position.x - 1f) * hy * aspect) + r * Vector3.up * ((2f * position.y - 1f) * hy) + r * Vector3.forward * position.z;
		}

		public Vector3 ViewportToScreenPoint(Vector3 position)
		{
			Rect p = pixelRect;
			return new Vector3(p.x + position.x * p.width, p.y + position.y * p.height, position.z);
		}

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			Rect p = pixelRect;
			return new Vector3((position.x - p.x) / p.width, (position.y - p.y) / p.height, position.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreenPoint(WorldToViewportPoint(position));
		public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));

		/// From the near plane; through the eye for perspective, along the view axis for orthographic.
		public Ray ViewportPointToRay(Vector3 position)
		{
			Vector3 o = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			return new Ray(o, orthographic ? transform.rotation * Vector3.forward : o - transform.position);
		}

		public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(ScreenToViewportPoint(position));

		/// Half the view height at distance z along the view axis.
		float HalfHeight(float z) => orthographic ? orthographicSize : z * (float)Math.Tan(fieldOfView * 0.5f * Math.PI / 180.0);
	}
}
