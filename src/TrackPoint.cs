/*
 * Holds one sampled point along the track: centre, edge, rail, split and border positions, side
 * and car directions, and the owning segment. Its methods pick among the three driving lines
 * (centre, outer edge, inner edge), numbering them 0 = outer, 1 = centre, 2 = inner.
 */
using UnityEngine;

public class TrackPoint {

	public int index;
	public Vector3 point;
	public Vector3 outerTrack;
	public Vector3 innerTrack;
	public Vector3 outerRail;
	public Vector3 innerRail;
	public Vector3 outerSplit;
	public Vector3 innerSplit;
	public Vector3 outerBorder;
	public Vector3 innerBorder;
	public Vector3 sideDir;
	public Vector3 carDir;
	public TrackSegment segment;

    public Vector3 GetNearestPoint(Vector3 point)
    {
        Vector3 ret = Vector3.zero;
        Vector3[] vs = new Vector3[3] {
           this.point, 
           outerTrack,
           innerTrack
        };
        float nearestDistance = -1f;
        foreach (Vector3 v in vs)
        {
            float distance = Vector3.Distance(v, point);
            // The first candidate wins ties, in the order centre, outer, inner.
            if (distance < nearestDistance || nearestDistance < 0)
            {
                nearestDistance = distance;
                ret = v;
            }
        }
        return ret;
    }
    public Vector3 GetRacingLinePoint(int r)
    {
        // Maps lane r to a point: 0 → outer, 1 → centre, 2 → inner. Any other r is out of range
        // for the array.
        int[] order = new int[] {1,0,2};
        Vector3[] vs = new Vector3[3] {
           this.point,
           outerTrack,
           innerTrack
        };
        return vs[order[r]];
    }
    public int GetNearestLine(Vector3 point)
    {
        Vector3[] vs = new Vector3[3] {
           this.point,
           outerTrack,
           innerTrack
        };
        float nearestDistance = -1f;
        int i = 0;
        int nearestIndex = 0;
        foreach (Vector3 v in vs)
        {
            float distance = Vector3.Distance(v, point);
            if (distance < nearestDistance || nearestDistance < 0)
            {
                nearestDistance = distance;
                nearestIndex = i;
            }
            i++;
        }
        // Converts the array position to the same lane numbering, so
        // GetRacingLinePoint(GetNearestLine(p)) returns the same point as GetNearestPoint(p).
        int[] order = new int[] { 1, 0, 2 };
        return order[nearestIndex];
    }
}
