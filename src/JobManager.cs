using UnityEngine;

public class JobManager : MonoBehaviour
{
	// Singleton:
	private static JobManager _instance = null;
	public static JobManager instance
	{
		get
		{
			// Reuses a JobManager already in the scene and only builds a new GameObject when none
			// is found.
			if (_instance == null)
			{
				_instance = FindObjectOfType(typeof(JobManager)) as JobManager;

				// If it still not exists, A new game object creation needed for making an instance.
				if (_instance == null)
				{
					GameObject singletonObject = new GameObject("JobManager");
					_instance = singletonObject.AddComponent<JobManager>();
				}
			}
			return _instance;
		}
	}

	void OnApplicationQuit()
	{
		// release reference on exit
		_instance = null;
	}
}
