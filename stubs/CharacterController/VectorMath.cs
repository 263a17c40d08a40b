// Stand-in for the character controller's VectorMath helpers (global namespace): working replacement.
using UnityEngine;

public static class VectorMath
{
    // The part of the vector lying along the direction's axis, as a signed length.
    public static float GetDotProduct(Vector3 vector, Vector3 direction)
    {
        if (direction.sqrMagnitude != 1f) direction.Normalize();
        return Vector3.Dot(vector, direction);
    }

    // The vector with its component along the direction removed.
    public static Vector3 RemoveDotVector(Vector3 vector, Vector3 direction)
    {
        if (direction.sqrMagnitude != 1f) direction.Normalize();
        return vector - direction * Vector3.Dot(vector, direction);
    }

    // Signed angle in degrees from a to b around the axis.
    public static float GetAngle(Vector3 a, Vector3 b, Vector3 axis)
    {
        a = RemoveDotVector(a, axis);
        b = RemoveDotVector(b, axis);
        return Vector3.SignedAngle(a, b, axis);
    }
}
