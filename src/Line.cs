/*
 * Static geometry helpers for infinite lines; each returns false and leaves its out values at
 * Vector3.zero when the lines are parallel to each other or to the plane.
 */
using UnityEngine;
using UnityEngine.UI;

public class Line : MonoBehaviour
{
	public static bool ClosestPointsOnTwoLines(out Vector3 closestPointLine1, out Vector3 closestPointLine2, Vector3 linePoint1, Vector3 lineVec1, Vector3 linePoint2, Vector3 lineVec2)
	{
		closestPointLine1 = Vector3.zero;
		closestPointLine2 = Vector3.zero;

		float a = Vector3.Dot(lineVec1, lineVec1);
		float b = Vector3.Dot(lineVec1, lineVec2);
		float c = Vector3.Dot(lineVec2, lineVec2);
		// d is zero when the directions are parallel or one has zero length; e.g. directions
		// (1,0,0) and (2,0,0) give a=1, b=2, c=4, d=4-4=0.
		float d = a * c - b * b;

		//lines are not parallel
		if (d != 0.0f)
		{
			Vector3 linePoints = linePoint1 - linePoint2;
			float e = Vector3.Dot(lineVec1, linePoints);
			float f = Vector3.Dot(lineVec2, linePoints);
			// Example: line1 through the origin along (1,0,0), line2 through (0,1,1) along
			// (0,0,1): e=0, f=-1, s=0, t=-1, giving (0,0,0) and (0,1,0).
			float s = (b * f - e * c) / d;
			float t = (a * f - e * b) / d;

			closestPointLine1 = linePoint1 + lineVec1 * s;
			closestPointLine2 = linePoint2 + lineVec2 * t;

			return true;
		}
		return false;
	}



	//This function returns the point where a line intersects a plane.
	public static bool LinePlaneIntersection(out Vector3 intersection, Vector3 linePoint, Vector3 lineVec, Vector3 planeNormal, Vector3 planePoint)
	{
		intersection = Vector3.zero;
		float t = 0.0f;

		float dotNumerator = Vector3.Dot(planePoint - linePoint, planeNormal);
		float dotDenominator = Vector3.Dot(lineVec, planeNormal);

		// A zero denominator means the line runs parallel to the plane; t may be negative, since
		// the line is infinite rather than a ray.
		if (dotDenominator != 0.0f)
		{
			t = dotNumerator / dotDenominator;
			Vector3 point = lineVec * t;
			intersection = linePoint + point;
			return true;
		}
		return false;
	}

}
