/*
 * Requires a mesh collider and a mesh filter on the object and hides its MeshRenderer at Start.
 * Odin's OnValueChanged attributes name the methods to run when WallHeight or ShowWall is edited
 * in the inspector.
 */
using System.Collections.Generic;
using Dreamteck.Splines;
using Sirenix.OdinInspector;
using UnityEngine;

[RequireComponent(typeof(MeshCollider))]
[RequireComponent(typeof(MeshFilter))]
public class GenerateLedgeColliderFromSpline : MonoBehaviour
{
    MeshFilter LedgeColliderMesh;
    MeshCollider LedgeColliderMesh_collider;
    private List<Vector3> Vertices;
    private List<int> Triangles;
    [OnValueChanged("GenerateMesh", false)]
    public float WallHeight = 1f;

    int count = 0;
    SplineComputer[] splines;

    [OnValueChanged("ToggleMr", false)]
    public bool ShowWall = false;

    public void Start()
    {
        GetComponent<MeshRenderer>().enabled = false;
    }
}
