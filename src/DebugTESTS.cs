using UnityEngine;

public class DebugTESTS : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// Logs the name of every collider that hits this object.
    /// </summary>
    private void OnCollisionEnter(Collision collision)
    {
        print("coolided with" + collision.collider.gameObject.name);
    }
}
