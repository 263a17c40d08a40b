using PathCreation;
using UnityEngine;

/// <summary>
/// This component has no behaviour yet.
/// </summary>
public class CameraPathAttractor : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
    }
}
