// Stand-in for Path Creator (PathCreation, PathCreation.Utility, PathCreation.Examples): plain stand-in. src only
// imports these namespaces and calls nothing in them, so each holds one empty type to make the namespace exist.
using UnityEngine;

namespace PathCreation
{
    public class PathCreator : MonoBehaviour { }
}

namespace PathCreation.Utility
{
    public static class MathUtility { }
}

namespace PathCreation.Examples
{
    public class PathFollower : MonoBehaviour { }
}
