/*
 * An empty MonoBehaviour that adds no fields or methods to its GameObject.
 */
using UnityEngine;

public class WireController : MonoBehaviour
{

	
}
