using UnityEngine;

public class RotateObject : MonoBehaviour
{
    public LevelControl level;

    /// <summary>
    /// Once set, the meerkat no longer turns, whatever SetRotate says.
    /// </summary>
    public bool gameOver;

    private bool rotate;

    public void SetRotate(bool rotate)
    {
        this.rotate = rotate;
    }

    void FixedUpdate()
    {
        if (rotate && !gameOver)
        {
            // Tilting right (positive x) turns the meerkat clockwise.
            GetComponent<Rigidbody2D>().AddTorque(-Input.acceleration.x * level.GetCurrentLevel().GetTorque());
        }
    }
}
