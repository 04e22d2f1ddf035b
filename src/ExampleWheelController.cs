/*
 * Spins a rigidbody about its local X axis while the up or down arrow is held, and passes its
 * scaled spin rate each frame to a material property that drives a motion-vector effect.
 */
using UnityEngine;

public class ExampleWheelController : MonoBehaviour
{
    private static class Uniforms
    {
        /// <summary>
        /// The shader property ID is looked up once, so the per-frame SetFloat call skips the
        /// string lookup.
        /// </summary>
        internal static readonly int _MotionAmount = Shader.PropertyToID("_MotionAmount");
    }

    public float acceleration;
    public Renderer motionVectorRenderer;

    Rigidbody m_Rigidbody;

    void Start()
    {
        // Fetch the Rigidbody component you attach from your GameObject
        m_Rigidbody = GetComponent<Rigidbody>();
        m_Rigidbody.maxAngularVelocity = 100f;
    }

    void Update()
    {
        if (Input.GetKey(KeyCode.UpArrow))
        {
            m_Rigidbody.AddRelativeTorque(new Vector3(-1 * acceleration, 0, 0), ForceMode.VelocityChange);
        }
        else if (Input.GetKey(KeyCode.DownArrow))
        {
            m_Rigidbody.AddRelativeTorque(new Vector3(1 * acceleration, 0, 0), ForceMode.VelocityChange);
        }

        // Up arrow adds negative X torque, so the negation makes it positive; a spin of 100 rad/s
        // gives 1, which the clamp below limits to 0.25.
        var speed = (-m_Rigidbody.angularVelocity.x) / 100;

        // Clamp for smoothness: velocity-buffer shouldn't deform too much.
        if (motionVectorRenderer)
        {
            motionVectorRenderer.material.SetFloat(Uniforms._MotionAmount, Mathf.Clamp(speed, -0.25f, 0.25f));
        }
    }
}
