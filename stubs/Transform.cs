// Stand-in for the Unity engine: the Transform hierarchy (parent and children, world and local
// position, rotation and scale). Unity itself does not run here.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Works out world position, rotation and scale on each read by walking up parentT, and
	/// converts world values back into local ones when set; SetParent reads the world pose first,
	/// relinks the child lists, then writes that pose back.
	/// </summary>
	public class Transform : Component
	{
		internal Transform parentT;
		internal List<Transform> children = new List<Transform>();
		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		public Transform parent
		{
			get { return parentT; }
			set { SetParent(value); }
		}

		// Keeps the world position and rotation, as Unity does.
		public void SetParent(Transform p)
		{
			Vector3 pos = position;
			Quaternion rot = rotation;
			if (parentT != null)
			{
				parentT.children.Remove(this);
			}
			parentT = p;
			if (p != null)
			{
				p.children.Add(this);
			}
			position = pos;
			rotation = rot;
		}

		public Vector3 position
		{
			get { return parentT == null ? localPosition : parentT.position + parentT.rotation * Vector3.Scale(parentT.lossyScale, localPosition); }
			set
			{
				if (parentT == null)
				{
					localPosition = value;
					return;
				}
				Vector3 s = parentT.lossyScale;
				Vector3 v = Quaternion.Inverse(parentT.rotation) * (value - parentT.position);
				localPosition = new Vector3(v.x / s.x, v.y / s.y, v.z / s.z);
			}
		}

		public Quaternion rotation
		{
			get { return parentT == null ? localRotation : parentT.rotation * localRotation; }
			set { localRotation = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value; }
		}

		public Vector3 lossyScale { get { return parentT == null ? localScale : Vector3.Scale(parentT.lossyScale, localScale); } }

		public Vector3 localEulerAngles
		{
			get { return localRotation.eulerAngles; }
			set { localRotation = Quaternion.Euler(value); }
		}

		public Vector3 eulerAngles { get { return rotation.eulerAngles; } }

		// A zero vector leaves the rotation as it is.
		public Vector3 forward
		{
			get { return rotation * Vector3.forward; }
			set
			{
				if (value.magnitude > 1e-5f)
				{
					rotation = Quaternion.LookRotation(value);
				}
			}
		}

		public Vector3 right { get { return rotation * Vector3.right; } }

		public void Translate(Vector3 translation)
		{
			position = position + rotation * translation;
		}

		public Vector3 InverseTransformDirection(Vector3 direction)
		{
			return Quaternion.Inverse(rotation) * direction;
		}
	}
}
