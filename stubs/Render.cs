// Stand-in for the Unity engine's camera, screen, GUI, line renderer, audio, textures and UI. It keeps
// what would be drawn or played; the renderer and the audio themselves are not rebuilt.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }

	public class Texture : Object { }

	public class AudioClip : Object
	{
		public float length = 1;
	}

	public static class Screen
	{
		/// <summary>
		/// Settable fixed fields here; Unity's Screen.width and height are read-only and report the
		/// real display.
		/// </summary>
		public static int width = 1280;
		public static int height = 720;
	}

	public class Camera : Behaviour
	{
		public float fieldOfView = 60;
		public int cullingMask = -1;

		public static Camera main
		{
			get
			{
				foreach (GameObject go in Engine.Objects())
				{
					if (go.activeInHierarchy && go.tag == "MainCamera" && go.GetComponent<Camera>() != null)
					{
						return go.GetComponent<Camera>();
					}
				}
				return null;
			}
		}

		// A perspective ray through the viewport point (0 to 1 on x and y) from the camera.
		public Ray ViewportPointToRay(Vector3 p)
		{
			float h = (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2);
			float aspect = (float)Screen.width / Screen.height;
			Vector3 local = new Vector3((2 * p.x - 1) * h * aspect, (2 * p.y - 1) * h, 1);
			return new Ray(transform.position, transform.rotation * local);
		}
	}

	public class LineRenderer : Behaviour
	{
		public float startWidth, endWidth;
		Vector3[] points = new Vector3[0];

		public int positionCount
		{
			get { return points.Length; }
			set { Array.Resize(ref points, value); }
		}

		public void SetVertexCount(int count) { positionCount = count; }
		public void SetPosition(int index, Vector3 position) { points[index] = position; }
		public Vector3 GetPosition(int index) { return points[index]; }

		public void SetWidth(float start, float end)
		{
			startWidth = start;
			endWidth = end;
		}
	}

	public static class GUI
	{
		public static Color color = Color.white;
		public static int depth;
		// What OnGUI drew in the last frame.
		public static List<Texture> Drawn = new List<Texture>();

		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend, float imageAspect)
		{
			// Only records the texture; Unity would draw it, and this stub ignores position, scale
			// mode and alpha.
			Drawn.Add(image);
		}
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1;
		public float pitch = 1;
		float endTime = -1;

		public bool isPlaying { get { return clip != null && Time.time < endTime; } }

		public void Play()
		{
			if (clip != null)
			{
				endTime = Time.time + clip.length / Math.Abs(pitch);
				Engine.Played.Add(clip.name);
			}
		}
	}

	public class CanvasGroup : Behaviour
	{
		public float alpha = 1;
		public bool blocksRaycasts = true;
		public bool interactable = true;
	}
}

namespace UnityEngine.UI
{
	public class SliderEvent
	{
		List<Action<float>> listeners = new List<Action<float>>();

		public void AddListener(Action<float> call) { listeners.Add(call); }

		internal void Invoke(float value)
		{
			foreach (Action<float> call in listeners.ToArray())
			{
				call(value);
			}
		}
	}

	public class Slider : MonoBehaviour
	{
		public SliderEvent onValueChanged = new SliderEvent();
		float current;

		public float value
		{
			get { return current; }
			set
			{
				// Unity's Slider clamps the value to its min and max (0 to 1 by default) before
				// comparing; this stub stores any value unclamped.
				if (value != current)
				{
					current = value;
					onValueChanged.Invoke(value);
				}
			}
		}
	}
}
