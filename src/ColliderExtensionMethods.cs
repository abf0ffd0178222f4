/*
 * Picks a uniformly random world-space point for a BoxCollider2D by scaling its size and offset by
 * the transform's lossy scale, rotating the offset, and sampling a box centred on the result.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

public static class ColliderExtensionMethods
{
    //*************************************************************
    // 2D
    //*************************************************************


    public static Vector2 RandomPositionInBoxCollider(this BoxCollider2D boxCollider)
    {
        // size scaled by transform.lossyScale
        Vector2 size = Vector2.Scale(boxCollider.size, boxCollider.transform.lossyScale);

        // offset scaled like the size, then rotation-aware
        Vector2 rotatedOffset = boxCollider.transform.rotation * Vector2.Scale(boxCollider.offset, boxCollider.transform.lossyScale);

        // bottom-left corner (axis-aligned)
        Vector2 min = (Vector2)boxCollider.transform.position + rotatedOffset - size * 0.5f;

        // Each axis is sampled independently, e.g. size (4,2) with min (-2,-1) gives x in [-2,2]
        // and y in [-1,1].
        return new Vector2(Random.Range(min.x, min.x + size.x), Random.Range(min.y, min.y + size.y));
    }
}
