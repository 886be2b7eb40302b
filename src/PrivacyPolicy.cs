using UnityEngine;

public class PrivacyPolicy : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        // Opens the page in the system browser as soon as this object starts.
        Application.OpenURL("https://sites.google.com/view/example-developer/home");
    }
}
