/*
 * Each physics step turns the object to face its target and pushes its rigidbody along that
 * facing, so it chases the target.
 */
using UnityEngine;

public class Rocket : MonoBehaviour
{
    public Transform target;
    public float moveSpeed;
    public ForceMode moveForceMode;


    private Rigidbody rb;

    private void Awake()
    {
        rb = this.GetComponent<Rigidbody>();
    }

    private void FixedUpdate()
    {
        this.transform.LookAt(target, Vector3.up);
        // Within FixedUpdate, Time.deltaTime is the fixed physics step, so the force applied each
        // step is moveSpeed times that step.
        rb.AddForce(moveSpeed * this.transform.forward * Time.deltaTime, moveForceMode);
    }
}
