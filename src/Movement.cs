using UnityEngine;

public class Movement : MonoBehaviour
{
    [SerializeField] private float _speed = 5;
    [SerializeField] private float _sensitivity = 1;

    /// <summary>
    /// The body turns about its vertical axis only, so it keeps walking on the ground.
    /// </summary>
    public void Rotate(Vector2 delta)
    {
        transform.Rotate(new Vector3(0, delta.x * _sensitivity, 0));
    }

    /// <summary>
    /// x goes right and z forward, in the body's own frame; called once per fixed step.
    /// </summary>
    public void Move(Vector3 direction)
    {
        transform.position += (transform.right * direction.x + transform.forward * direction.z) * (_speed * Time.fixedDeltaTime);
    }
}
