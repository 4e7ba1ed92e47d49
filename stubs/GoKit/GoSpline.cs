// Stand-in for GoKit's GoSpline (prime31's tween library, not rebuilt): a path through its nodes; three nodes
// make a quadratic Bezier curve (the middle one pulls the curve), other counts or straight lines join the nodes
// by straight segments of equal share.
using System.Collections.Generic;
using UnityEngine;

public class GoSpline
{
	public List<Vector3> nodes;
	readonly bool _useStraightLines;

	public GoSpline(Vector3[] nodes, bool useStraightLines = false)
	{
		this.nodes = new List<Vector3>(nodes);
		_useStraightLines = useStraightLines;
	}

	public Vector3 getPointOnPath(float t)
	{
		if (nodes.Count == 3 && !_useStraightLines)
		{
			float u = 1 - t;
			return nodes[0] * (u * u) + nodes[1] * (2 * u * t) + nodes[2] * (t * t);
		}
		float p = Mathf.Clamp01(t) * (nodes.Count - 1);
		int i = Mathf.Min((int)p, nodes.Count - 2);
		return Vector3.Lerp(nodes[i], nodes[i + 1], p - i);
	}
}
