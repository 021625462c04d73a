/*
 * Keeps this object at a target's position every frame.
 */
using UnityEngine;

public class FollowPosition : MonoBehaviour
{
    Transform target;

    void Start()
    {
    }

    void Update()
    {
        if (target != null)
        {
            transform.position = target.position;
        }
    }

    public void Follow(Transform target)
    {
        this.target = target;
        // Snaps at once, so the object does not lag one frame behind.
        transform.position = target.position;
    }
}
