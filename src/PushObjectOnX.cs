/*
 * When an object tagged "Meerkat" hits, plays pushSound on this object's AudioSource and throws
 * the meerkat sideways by replacing its Rigidbody2D velocity.
 */
using UnityEngine;

public class PushObjectOnX : MonoBehaviour
{
    public AudioClip pushSound;
    private AudioSource audioSourceMain;

    // Start is called before the first frame update
    void Start()
    {
        // OnCollisionEnter2D uses this source, so a collision before Start would find it null.
        this.audioSourceMain = GetComponent<AudioSource>();
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        if(collision.gameObject.tag == "Meerkat") 
        {
            // Priority 0 is Unity's highest, so this sound is the last to be dropped when voices
            // run out.
            audioSourceMain.priority = 0;
            audioSourceMain.clip = pushSound;
            audioSourceMain.Play();

            Debug.Log("OnCollisionEnter2D done: " + collision.gameObject.tag);

            Vector2 dir = collision.gameObject.GetComponent<Rigidbody2D>().position;
            dir.y *= -1;

            Debug.Log("OnCollisionEnter2D done: " + collision.gameObject.tag + " dir.x: " + dir.x);

            float x = 12.0f;
            float y = 1;

            // The push points toward x = 0. A meerkat at x = 3 gets -12, and one at or left of 0
            // gets +12, each with an upward speed of 1.
            if(dir.x > 0) 
            {
                x *= -1;
            }

            /* Reset the meerkat */
            collision.gameObject.GetComponent<Rigidbody2D>().velocity=Vector3.zero;
            // Clears spin too, so only the new linear velocity remains.
            collision.gameObject.GetComponent<Rigidbody2D>().angularVelocity=0;        

            collision.gameObject.GetComponent<Rigidbody2D>().velocity=new Vector3(x, y, 0);
        } 
        else 
        {
            Debug.Log("OnCollisionEnter2D other: " + collision.gameObject.tag);
        }
    }
}
