using UnityEngine;

public class DisableOnStart : MonoBehaviour
{

    public GameObject target;
    // Start is called before the first frame update
    void Start()
    {
        // Disables target if it is set, otherwise this object.
        if (target != null)
        {
            target.gameObject.SetActive(false);
        }
        else
        {
            this.gameObject.SetActive(false);
        }


    }
}
