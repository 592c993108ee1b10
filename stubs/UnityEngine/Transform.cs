// Stand-in for the Unity engine (UnityEngine): Transform hierarchy (parent, children, Find by path) with local/world position, rotation and scale as plain state.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform m_Parent;
		internal List<Transform> m_Children = new List<Transform>();
		Vector3 m_LocalPosition = Vector3.zero;
		Quaternion m_LocalRotation = Quaternion.identity;
		Vector3 m_LocalScale = Vector3.one;

		internal Transform()
		{
		}

		public Transform parent
		{
			get { return m_Parent; }
			set { SetParent(value); }
		}

		// The world position, rotation and scale stay as they were.
		void SetParent(Transform newParent)
		{
			if (ReferenceEquals(newParent, m_Parent))
				return;
			Vector3 worldPosition = position;
			Quaternion worldRotation = rotation;
			Vector3 worldScale = lossyScale;
			bool wasActive = m_GameObject.activeInHierarchy;
			if (!ReferenceEquals(m_Parent, null))
				m_Parent.m_Children.Remove(this);
			m_Parent = newParent;
			if (!ReferenceEquals(newParent, null))
				newParent.m_Children.Add(this);
			position = worldPosition;
			rotation = worldRotation;
			Vector3 ps = ReferenceEquals(m_Parent, null) ? Vector3.one : m_Parent.lossyScale;
			m_LocalScale = new Vector3(ps.x != 0f ? worldScale.x / ps.x : m_LocalScale.x,
				ps.y != 0f ? worldScale.y / ps.y : m_LocalScale.y,
				ps.z != 0f ? worldScale.z / ps.z : m_LocalScale.z);
			bool isActive = m_GameObject.activeInHierarchy;
			if (wasActive != isActive)
				EngineScene.Propagate(m_GameObject, isActive);
		}

		public Transform root
		{
			get
			{
				Transform t = this;
				while (!ReferenceEquals(t.m_Parent, null))
					t = t.m_Parent;
				return t;
			}
		}

		public int childCount
		{
			get { return m_Children.Count; }
		}

		public int GetChildCount()
		{
			return m_Children.Count;
		}

		/// <summary>
		/// An index outside 0 to childCount - 1 throws the list's ArgumentOutOfRangeException here,
		/// where Unity throws a UnityException.
		/// </summary>
		public Transform GetChild(int index)
		{
			return m_Children[index];
		}

		public Transform Find(string name)
		{
			Transform current = this;
			foreach (string part in name.Split('/'))
			{
				if (part.Length == 0)
					continue;
				if (part == "..")
				{
					current = current.parent;
					if (ReferenceEquals(current, null))
						return null;
					continue;
				}
				Transform next = null;
				foreach (Transform child in current.m_Children)
				{
					if (child.name == part)
					{
						next = child;
						break;
					}
				}
				if (ReferenceEquals(next, null))
					return null;
				current = next;
			}
			return current;
		}

		public Transform FindChild(string name)
		{
			return Find(name);
		}

		/// <summary>
		/// Walks a copy of the child list taken now, so children added or moved during the loop
		/// don't change it; Unity's enumerator reads the live children by index on each step.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return m_Children.ToArray().GetEnumerator();
		}

		public Vector3 localPosition
		{
			get { return m_LocalPosition; }
			set { m_LocalPosition = value; }
		}

		public Quaternion localRotation
		{
			get { return m_LocalRotation; }
			set { m_LocalRotation = value; }
		}

		public Vector3 localScale
		{
			get { return m_LocalScale; }
			set { m_LocalScale = value; }
		}

		public Vector3 localEulerAngles
		{
			get { return m_LocalRotation.eulerAngles; }
			set { m_LocalRotation = Quaternion.Euler(value); }
		}

		public Vector3 position
		{
			get { return ReferenceEquals(m_Parent, null) ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition); }
			set { m_LocalPosition = ReferenceEquals(m_Parent, null) ? value : m_Parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return ReferenceEquals(m_Parent, null) ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
			set { m_LocalRotation = ReferenceEquals(m_Parent, null) ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
		}

		public Vector3 lossyScale
		{
			get { return ReferenceEquals(m_Parent, null) ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale); }
		}

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				Matrix4x4 local = Matrix4x4.TRS(m_LocalPosition, m_LocalRotation, m_LocalScale);
				return ReferenceEquals(m_Parent, null) ? local : m_Parent.localToWorldMatrix * local;
			}
		}

		public Matrix4x4 worldToLocalMatrix
		{
			get { return localToWorldMatrix.inverse; }
		}

		public Vector3 TransformPoint(Vector3 position)
		{
			return localToWorldMatrix.MultiplyPoint3x4(position);
		}

		public Vector3 InverseTransformPoint(Vector3 position)
		{
			return worldToLocalMatrix.MultiplyPoint3x4(position);
		}
	}
}
