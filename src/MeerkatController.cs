/*
 * Moves the meerkat sideways by the device's tilt at the current level's speed while control is
 * on, and places it above the top of the screen before play. GameController turns control on and
 * off through SetControl.
 */
using UnityEngine;

public class MeerkatController : MonoBehaviour
{
	public Camera cam;

	public AudioClip impactWalking;

    public LevelControl level;
    private float speed = 0.5f;
    private float maxWidth;
	private bool canControl;

	private AudioSource audioSourceMain;

	void Start()
	{
		if (cam == null)
		{
			cam = Camera.main;
		}

		canControl = false;

		audioSourceMain = GetComponent<AudioSource>();
		audioSourceMain.loop = false;
	}

	public void PrepareMeerkat()
	{
		Vector3 upperCorner = new Vector3 (Screen.width, Screen.height , 0.0f);
		Vector3 targetWidth = cam.ScreenToWorldPoint(upperCorner);
		float meerkatHeight = GetComponent<Renderer>().bounds.extents.y;

		// targetWidth.y is the world y of the screen's top edge, so the start point is centred at
		// x 0, a quarter of the sprite's height above that edge.
		Vector3 nPosition = new Vector3 (0.0f, targetWidth.y + meerkatHeight / 2.0f, 0.0f);

		GetComponent<Rigidbody2D>().MovePosition (nPosition);
    }



	void FixedUpdate()
	{
		if (canControl)
		{
			Vector3 direction = Vector3.zero;

            speed = level.GetCurrentLevel().GetSpeed();

            direction.x = Input.acceleration.x;

			// Normalizing only above length 1 caps the tilt input, so with only x set it stays
			// within -1 to 1.
			if (direction.sqrMagnitude > 1)
				direction.Normalize();

			direction *= Time.deltaTime;

			transform.Translate (direction * speed);
        }
    }
	
	public void SetControl(bool control)
	{
		canControl = control;
	}
}
