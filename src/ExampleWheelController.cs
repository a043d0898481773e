using UnityEngine;

/// <summary>
/// This is an example of how to drive motion vector for custom geometry, in this case,
/// the tyre main _MotionAmount uniform connects to it in the original shader.
/// To make motion vector work for custom shader geometry, you can do something similar.
/// </summary>
public class ExampleWheelController : MonoBehaviour
{
    public float acceleration;
    static class Uniforms
    {
        internal static readonly int _MotionAmount = Shader.PropertyToID("_MotionAmount");
    }

    public Renderer motionVectorRenderer;
    private Rigidbody m_Rigidbody;
    void Start()
    {
        m_Rigidbody = GetComponent<Rigidbody>();
        // Unity caps angular velocity by default; raising it to 100 lets the wheel spin fast
        // enough for the blur value to reach its clamp.
        m_Rigidbody.maxAngularVelocity = 100;
    }

    void Update()
    {
        if (Input.GetKey(KeyCode.UpArrow))
            m_Rigidbody.AddRelativeTorque(new Vector3(-1 * acceleration, 0, 0), ForceMode.Acceleration);
        else if (Input.GetKey(KeyCode.DownArrow))
            m_Rigidbody.AddRelativeTorque(new Vector3(1 * acceleration, 0, 0), ForceMode.Acceleration);

        // At 100 rad/s this gives 1, so the clamp below saturates from 25 rad/s on; the sign is
        // flipped because forward torque is negative x.
        float amount = (-m_Rigidbody.angularVelocity.x) / 100;
        if (motionVectorRenderer)
            motionVectorRenderer.material.SetFloat(Uniforms._MotionAmount, Mathf.Clamp(amount, -0.25f, 0.25f));
    }
}
