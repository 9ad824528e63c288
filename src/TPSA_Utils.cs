using UnityEngine;

public static class TPSA_Utils
{
	public static void SetParentToObject(GameObject child, Transform parent)
	{
		child.transform.parent = parent;
	}

	/// <summary>
	/// Plays the clip from a short-lived object at position, under parent, gone when the clip ends.
	/// </summary>
	public static void PlaySoundAtPosition(AudioClip clip, Vector3 position, float volume, Transform parent, float pitch)
	{
		if (clip == null)
		{
			return;
		}

		GameObject soundObject = new GameObject("Sound " + clip.name);
		soundObject.transform.position = position;
		SetParentToObject(soundObject, parent);

		AudioSource source = soundObject.AddComponent<AudioSource>();
		source.clip = clip;
		source.volume = volume;
		source.pitch = pitch;
		source.Play();

		Object.Destroy(soundObject, clip.length / pitch);
	}
}
