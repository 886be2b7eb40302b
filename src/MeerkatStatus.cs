/*
 * Stores one boolean flag, true until set, for other scripts to read and write.
 */
using UnityEngine;

public class MeerkatStatus : MonoBehaviour
{
    private bool meerkatStatus = true;

    public void SetMeerkatStatus(bool status) 
    {
        this.meerkatStatus = status;
    }

    public bool GetMeerkatStatus() 
    {
        return this.meerkatStatus;
    }
}
