/*
 * Spins its object about local z at sensitivity degrees per second.
 */
using UnityEngine;

public class RotateSelf : MonoBehaviour
{
    public int sensitivity = 100;

    void Update()
    {
        this.transform.Rotate(Vector3.forward * Time.deltaTime * sensitivity);
    }
}
