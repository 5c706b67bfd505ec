using UnityEngine;

public class Rotator : MonoBehaviour
{
	public Vector3 axis;
	public float speed;
	// Use this for initialization
	void Start ()
	{
		// Normalized once, so later changes to axis are not normalized.
		axis.Normalize ();
	}
	
	// Update is called once per frame
	void Update ()
	{
		// The angle is absolute, not accumulated, and uses real time, so timeScale has no effect.
		// With speed 30, the rotation is 90 degrees after 3 seconds.
		transform.localRotation = Quaternion.AngleAxis (speed*Time.realtimeSinceStartup, axis);
	}
}
