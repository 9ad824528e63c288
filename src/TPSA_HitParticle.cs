using UnityEngine;

public class TPSA_HitParticle : MonoBehaviour
{
	public static TPSA_HitParticle Instance;

	// Particles[i] is spawned on a hit against a collider tagged HitTags[i].
	public string[] HitTags;
	public GameObject[] Particles;

	void Awake()
	{
		Instance = this;
	}

	public GameObject SelectHitParticle(string tag)
	{
		int index = System.Array.IndexOf(HitTags, tag);
		if (index < 0 || index >= Particles.Length)
		{
			return null;
		}
		return Particles[index];
	}
}
