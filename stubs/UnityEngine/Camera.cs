// Stands in for UnityEngine.Camera: orthographic projection maths between world, viewport and screen (full-screen view).
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TransparencySortMode { Default = 0, Perspective = 1, Orthographic = 2, CustomAxis = 3 }

	public class Camera : Behaviour
	{
		static readonly List<Camera> cameras = new List<Camera>();

		[SerializeField] private float m_OrthographicSize = 5f;
		[SerializeField] private float m_NearClipPlane = 0.3f;
		[SerializeField] private float m_FarClipPlane = 1000f;
		[SerializeField] private int m_CullingMask = -1;
		private float m_Aspect = -1f;

		public Camera() { lock (cameras) cameras.Add(this); }

		// The first enabled camera on an active object tagged "MainCamera".
		public static Camera main
		{
			get
			{
				lock (cameras)
				{
					cameras.RemoveAll(c => ReferenceEquals(c, null) || c == null);
					foreach (Camera c in cameras)
						if (c.isActiveAndEnabled && c.CompareTag("MainCamera")) return c;
				}
				return null;
			}
		}

		// Outside rendering there is no camera drawing; the main camera is the one in use.
		public static Camera current { get { return main; } }

		// The maths here is orthographic only, as every camera of this 2D game is.
		public bool orthographic { get; set; } = true;
		public float orthographicSize { get { return m_OrthographicSize; } set { m_OrthographicSize = value; } }
		public float nearClipPlane { get { return m_NearClipPlane; } set { m_NearClipPlane = value; } }
		public float farClipPlane { get { return m_FarClipPlane; } set { m_FarClipPlane = value; } }
		public int cullingMask { get { return m_CullingMask; } set { m_CullingMask = value; } }
		public TransparencySortMode transparencySortMode { get; set; }

		// Width over height of the screen unless set.
		public float aspect
		{
			get { return m_Aspect > 0f ? m_Aspect : (float)Screen.width / Mathf.Max(1, Screen.height); }
			set { m_Aspect = value; }
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float h = 2f * m_OrthographicSize;
			return new Vector3(local.x / (h * aspect) + 0.5f, local.y / h + 0.5f, local.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float h = 2f * m_OrthographicSize;
			Vector3 local = new Vector3((position.x - 0.5f) * h * aspect, (position.y - 0.5f) * h, position.z);
			return transform.position + transform.rotation * local;
		}

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			return new Vector3(position.x / Screen.width, position.y / Screen.height, position.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = WorldToViewportPoint(position);
			return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return ViewportToWorldPoint(ScreenToViewportPoint(position));
		}

		// Orthographic: the ray starts on the near plane under the screen point and runs along the view.
		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 p = ScreenToViewportPoint(position);
			p.z = m_NearClipPlane;
			return new Ray(ViewportToWorldPoint(p), transform.rotation * Vector3.forward);
		}
	}
}
