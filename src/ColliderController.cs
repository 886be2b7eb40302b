/*
 * On a 2D collision with an object tagged ColliderGamePlay, marks this object's MeerkatStatus
 * false and disables the collider it hit; any other tag is only logged.
 */
using UnityEngine;

public class ColliderController : MonoBehaviour
{
    void Start()
    {

    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.gameObject.tag == "ColliderGamePlay")
        {
            GetComponent<MeerkatStatus>().SetMeerkatStatus(false);
            collision.collider.enabled = false;
            Debug.Log("OnCollisionEnter2D done: " + collision.gameObject.tag);
        }
        else
        {
            Debug.Log("OnCollisionEnter2D other: " + collision.gameObject.tag);
        }
    }
}
