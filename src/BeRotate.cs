/*
 * Spins the object around its z axis at a rate set by cycle.
 */
using UnityEngine;

public class BeRotate : MonoBehaviour
{
    [SerializeField]
    float cycle = 1;

    float t;

    void Start()
    {
    }

    void Update()
    {
        // t runs from 0 to 2π per cycle, and the z angle is t in degrees.
        t += Time.deltaTime * Mathf.PI * 2 / cycle;
        t %= Mathf.PI * 2;

        Vector3 rotateVec = transform.eulerAngles;
        rotateVec.z = t * 180 / Mathf.PI;
        transform.eulerAngles = rotateVec;
    }
}
