/*
 * Show flips a private flag, starting false, and sets the about text's visibility to match.
 */
using UnityEngine;
using UnityEngine.UI;

public class About : MonoBehaviour
{
    public GameObject aboutButton;
    public GameObject aboutText;

    private bool show;

    void Start()
    {

    }

    void Update()
    {

    }

    public void Show()
    {
        show = !show;

        aboutText.SetActive(show);
    }
}
