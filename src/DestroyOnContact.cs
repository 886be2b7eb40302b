/*
 * When a trigger is entered, plays the impact clip at 0.7 volume and stops the entering body's
 * motion, rotation and gravity with its mass fixed at 1, then destroys its object ten seconds
 * later.
 */
using UnityEngine;

public class DestroyOnContact: MonoBehaviour
{
	public AudioClip impact;

	private AudioSource audioSource;

	void Start()
	{
		audioSource = GetComponent<AudioSource>();
	}

	void OnTriggerEnter2D (Collider2D other) 
	{
		audioSource.PlayOneShot(impact, 0.7F);
		other.attachedRigidbody.velocity = Vector3.zero;
		other.attachedRigidbody.angularVelocity = 0.0F;
		other.attachedRigidbody.freezeRotation = true;
		other.attachedRigidbody.gravityScale = 0;
		other.attachedRigidbody.useAutoMass = false;
		other.attachedRigidbody.mass = 1;
		Destroy(other.gameObject, 10);
	}
}
