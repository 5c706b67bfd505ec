/*
 * Sets the playback speed of one named clip on an Animation once, at Start.
 */
using UnityEngine;

public class AnimationSpeed : MonoBehaviour
{
    [SerializeField]
    private Animation anim;
    [SerializeField]
    private float speed = 1;
    [SerializeField]
    private string clipname = "Take 001";

    private void Start()
    {
        anim[clipname].speed = speed;
    }
}
