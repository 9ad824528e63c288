// Stand-in for the Unity engine's Animator. The game's animator controller is an asset that is not
// here: the host hands the Animator a table of rows (parameter, layer, state tag, length), and the
// Animator plays it after Update each frame, with no blending.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct AnimatorStateInfo
	{
		public int tagHash;
		public float normalizedTime;
	}

	public class Animator : Behaviour
	{
		class Row
		{
			public string parameter, tag;
			public int layer;
			public float length;
		}

		List<Row> rows = new List<Row>();
		Dictionary<string, float> values = new Dictionary<string, float>();
		Dictionary<int, Row> current = new Dictionary<int, Row>();
		Dictionary<int, float> times = new Dictionary<int, float>();

		public static int StringToHash(string name)
		{
			unchecked
			{
				int h = (int)2166136261;
				foreach (char c in name)
				{
					h = (h ^ c) * 16777619;
				}
				return h;
			}
		}

		public void AddState(string parameter, int layer, string tag, float length)
		{
			rows.Add(new Row { parameter = parameter, layer = layer, tag = tag, length = length });
		}

		float Get(string name)
		{
			float v;
			return values.TryGetValue(name, out v) ? v : 0;
		}

		public bool GetBool(string name) { return Get(name) != 0; }
		public int GetInteger(string name) { return (int)Get(name); }
		public float GetFloat(string name) { return Get(name); }
		public void SetBool(string name, bool value) { values[name] = value ? 1 : 0; }
		public void SetInteger(string name, int value) { values[name] = value; }
		public void SetFloat(string name, float value) { values[name] = value; }

		// Eases toward value, covering deltaTime / dampTime of the gap this call.
		public void SetFloat(string name, float value, float dampTime, float deltaTime)
		{
			float now = Get(name);
			values[name] = dampTime > 0 ? now + (value - now) * Mathf.Clamp01(deltaTime / dampTime) : value;
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer)
		{
			AnimatorStateInfo info = new AnimatorStateInfo();
			Row row;
			if (current.TryGetValue(layer, out row) && row != null)
			{
				info.tagHash = StringToHash(row.tag);
				info.normalizedTime = times[layer];
			}
			return info;
		}

		// No blending: a state is entered at once.
		public bool IsInTransition(int layer) { return false; }

		internal void Step(float deltaTime)
		{
			HashSet<int> layers = new HashSet<int>();
			foreach (Row r in rows)
			{
				layers.Add(r.layer);
			}
			foreach (int layer in layers)
			{
				Row row;
				current.TryGetValue(layer, out row);
				if (row != null)
				{
					times[layer] += deltaTime / row.length;
					if (times[layer] < 1)
					{
						continue;
					}
					if (GetBool(row.parameter))
					{
						times[layer] -= 1;
						continue;
					}
				}
				current[layer] = rows.Find(r => r.layer == layer && GetBool(r.parameter));
				times[layer] = 0;
			}
		}
	}
}
