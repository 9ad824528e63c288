using UnityEngine;

public class GameManager : MonoBehaviour
{
	public static GameManager Instance;
	public int CurrentLevel;

	void Awake()
	{
		// The last one to wake wins, and Instance is null until one wakes.
		Instance = this;
	}
}
