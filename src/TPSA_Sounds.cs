using UnityEngine;

public class TPSA_Sounds : MonoBehaviour
{
	public static TPSA_Sounds Instance;

	public AudioClip[] FxAudios;
	// HitAudios[i] is played on a hit against a collider tagged HitTags[i].
	public string[] HitTags;
	public AudioClip[] HitAudios;

	void Awake()
	{
		Instance = this;
	}

	public AudioClip SelectRandomFxAudio()
	{
		if (FxAudios == null || FxAudios.Length == 0)
		{
			return null;
		}
		return FxAudios[Random.Range(0, FxAudios.Length)];
	}

	public AudioClip SelectHitAudio(string tag)
	{
		// An unknown tag, or an index past the end of HitAudios, gives null. A null HitTags makes
		// IndexOf throw.
		int index = System.Array.IndexOf(HitTags, tag);
		if (index < 0 || index >= HitAudios.Length)
		{
			return null;
		}
		return HitAudios[index];
	}
}
