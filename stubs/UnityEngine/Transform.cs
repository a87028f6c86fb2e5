// Stand-in for Unity's Transform: a hierarchy of local position, rotation and scale with real world maths.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Keeps a tree of transforms, each holding local position, rotation and scale, and derives
	/// world values by walking the parent links, so world setters convert through the parent;
	/// reparenting also tells Engine.
	/// </summary>
	public enum Space { World, Self }

	public partial class Transform : Component, IEnumerable
	{
		Vector3 localPos = Vector3.zero;
		Quaternion localRot = Quaternion.identity;
		Vector3 localScl = Vector3.one;
		internal Transform parentTransform;
		internal readonly List<Transform> children = new List<Transform>();

		public Vector3 localPosition { get { return localPos; } set { localPos = value; } }
		public Quaternion localRotation { get { return localRot; } set { localRot = value; } }
		public Vector3 localScale { get { return localScl; } set { localScl = value; } }

		public Vector3 position
		{
			get { return parentTransform == null ? localPos : parentTransform.TransformPoint(localPos); }
			set { localPos = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
		}
		public Quaternion rotation
		{
			get { return parentTransform == null ? localRot : parentTransform.rotation * localRot; }
			set { localRot = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 localEulerAngles { get { return localRot.eulerAngles; } set { localRot = Quaternion.Euler(value); } }
		/// <summary>
		/// Multiplies local scales up the parent chain component by component and ignores parent
		/// rotations, whereas Unity derives lossyScale from the world matrix, so results differ
		/// under rotated, non-uniformly scaled parents.
		/// </summary>
		public Vector3 lossyScale
		{
			get
			{
				Vector3 s = localScl;
				for (Transform p = parentTransform; p != null; p = p.parentTransform) s = Vector3.Scale(s, p.localScl);
				return s;
			}
		}

		public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
		public Vector3 right { get { return rotation * Vector3.right; } set { rotation = Quaternion.FromToRotation(Vector3.right, value); } }
		public Vector3 up { get { return rotation * Vector3.up; } set { rotation = Quaternion.FromToRotation(Vector3.up, value); } }

		public Transform parent { get { return parentTransform; } set { SetParent(value, true); } }
		public Transform root { get { Transform t = this; while (t.parentTransform != null) t = t.parentTransform; return t; } }
		public int childCount { get { return children.Count; } }
		/// <summary>
		/// An out-of-range index throws the list's ArgumentOutOfRangeException here, where Unity
		/// throws a UnityException.
		/// </summary>
		public Transform GetChild(int index) { return children[index]; }
		public IEnumerator GetEnumerator() { return new List<Transform>(children).GetEnumerator(); }
		/// <summary>
		/// A root always reports 0 here, and SetSiblingIndex does nothing on a root, whereas Unity
		/// reads and changes the order among the scene's root objects.
		/// </summary>
		public int GetSiblingIndex() { return parentTransform == null ? 0 : parentTransform.children.IndexOf(this); }
		public void SetSiblingIndex(int index)
		{
			if (parentTransform == null) return;
			parentTransform.children.Remove(this);
			parentTransform.children.Insert(Mathf.Clamp(index, 0, parentTransform.children.Count), this);
		}
		public bool IsChildOf(Transform other)
		{
			for (Transform t = this; t != null; t = t.parentTransform) if (t == other) return true;
			return false;
		}

		public void SetParent(Transform newParent) { SetParent(newParent, true); }
		public void SetParent(Transform newParent, bool worldPositionStays)
		{
			if ((object)newParent == parentTransform) return;
			bool wasActive = gameObject.activeInHierarchy;
			Vector3 p = position; Quaternion r = rotation; Vector3 s = lossyScale;
			if (parentTransform != null) parentTransform.children.Remove(this);
			else Engine.Unroot(gameObject);
			parentTransform = newParent;
			if (newParent != null) newParent.children.Add(this);
			else Engine.Register(gameObject);
			if (worldPositionStays)
			{
				position = p; rotation = r;
				Vector3 ps = newParent == null ? Vector3.one : newParent.lossyScale;
				localScale = new Vector3(Div(s.x, ps.x), Div(s.y, ps.y), Div(s.z, ps.z));
			}
			Engine.ParentChanged(gameObject, wasActive);
		}
		static float Div(float a, float b) { return b == 0f ? a : a / b; }

		public Transform Find(string n)
		{
			Transform t = this;
			foreach (string part in n.Split('/'))
			{
				Transform next = null;
				foreach (Transform c in t.children) if (c.name == part) { next = c; break; }
				if (next == null) return null;
				t = next;
			}
			return t;
		}
		public Transform FindChild(string n) { return Find(n); }
		public void DetachChildren() { foreach (Transform c in new List<Transform>(children)) c.SetParent(null); }

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 w = localRot * Vector3.Scale(localScl, p) + localPos;
			return parentTransform == null ? w : parentTransform.TransformPoint(w);
		}
		public Vector3 TransformPoint(float x, float y, float z) { return TransformPoint(new Vector3(x, y, z)); }
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 l = parentTransform == null ? p : parentTransform.InverseTransformPoint(p);
			Vector3 q = Quaternion.Inverse(localRot) * (l - localPos);
			return new Vector3(Div(q.x, localScl.x), Div(q.y, localScl.y), Div(q.z, localScl.z));
		}
		public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
		public Vector3 TransformDirection(float x, float y, float z) { return rotation * new Vector3(x, y, z); }
		public Vector3 InverseTransformDirection(Vector3 d) { return Quaternion.Inverse(rotation) * d; }
		public Vector3 TransformVector(Vector3 v) { return rotation * Vector3.Scale(lossyScale, v); }
		public Vector3 InverseTransformVector(Vector3 v)
		{
			Vector3 q = Quaternion.Inverse(rotation) * v, s = lossyScale;
			return new Vector3(Div(q.x, s.x), Div(q.y, s.y), Div(q.z, s.z));
		}

		public void Translate(Vector3 t) { Translate(t, Space.Self); }
		public void Translate(Vector3 t, Space relativeTo) { position += relativeTo == Space.World ? t : TransformDirection(t); }
		public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z), Space.Self); }
		public void Translate(float x, float y, float z, Space relativeTo) { Translate(new Vector3(x, y, z), relativeTo); }
		public void Translate(Vector3 t, Transform relativeTo) { position += relativeTo == null ? t : relativeTo.TransformDirection(t); }
		public void Rotate(Vector3 euler) { Rotate(euler, Space.Self); }
		public void Rotate(Vector3 euler, Space relativeTo)
		{
			Quaternion q = Quaternion.Euler(euler);
			if (relativeTo == Space.Self) localRotation = localRotation * q;
			else rotation = q * rotation;
		}
		public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z), Space.Self); }
		public void Rotate(float x, float y, float z, Space relativeTo) { Rotate(new Vector3(x, y, z), relativeTo); }
		public void Rotate(Vector3 axis, float angle) { Rotate(axis, angle, Space.Self); }
		public void Rotate(Vector3 axis, float angle, Space relativeTo)
		{
			if (relativeTo == Space.Self) localRotation = localRotation * Quaternion.AngleAxis(angle, axis);
			else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
		}
		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}
		public void LookAt(Transform target) { LookAt(target.position, Vector3.up); }
		public void LookAt(Transform target, Vector3 worldUp) { LookAt(target.position, worldUp); }
		public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }
		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			Vector3 d = worldPosition - position;
			if (d.sqrMagnitude > 0f) rotation = Quaternion.LookRotation(d, worldUp);
		}
		public void SetPositionAndRotation(Vector3 p, Quaternion r) { position = p; rotation = r; }
	}
}
