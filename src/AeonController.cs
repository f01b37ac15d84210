/*
 * Spins the "Antennae" child of the "Model" child about its local Z axis at antennaeRotateSpeed
 * degrees per second.
 */
using UnityEngine;

public class AeonController : MonoBehaviour
{
    private Transform Model;
    private Transform transAntennae;

    public float antennaeRotateSpeed = 40.0f;

    void Start ()
    {
        Model = transform.FindChild("Model");
        transAntennae = Model.FindChild("Antennae");
    }
	
	void Update ()
	{
        transAntennae.Rotate(0.0f, 0.0f, antennaeRotateSpeed * Time.deltaTime);
	}
}
