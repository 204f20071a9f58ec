/*
 * Inclusive rectangle tests for a placed mark: minBounds and maxBounds are offsets from location,
 * so each check adds location to get world bounds and a point on an edge counts as inside.
 */
using UnityEngine;

public struct MapMark {
    public string name;
    public string path;
    public Vector2i location;
    public Vector2i minBounds;
    public Vector2i maxBounds;

    /// <summary>
    /// Checks if coordinate is inside bounds.
    /// </summary>
    /// <returns><c>true</c>, if the coordinate is inside bounds, <c>false</c> otherwise.</returns>
    /// <param name="coord">Coordinate to check.</param>
    public bool IsInsideBounds(Vector2i coord) {
        if (coord.x > this.maxBounds.x + this.location.x)
            return false;

        if (coord.x < this.minBounds.x + this.location.x)
            return false;

        if (coord.y > this.maxBounds.y + this.location.y)
            return false;

        if (coord.y < this.minBounds.y + this.location.y)
            return false;
        return true;
    }

    /// <summary>
    /// Tests a width-by-height rectangle whose lowest corner is pos, covering pos.x to pos.x +
    /// width - 1. For example, pos.x 5 and width 3 span 5 to 7, so a mark whose world min x is 8 is
    /// rejected by the second check.
    /// </summary>
    public bool IsIntersecting(Vector2i pos, int width, int height) {
            if (pos.x > this.maxBounds.x + this.location.x)
                return false;

            if (pos.x + width - 1 < this.minBounds.x + this.location.x)
                return false;

            if (pos.y > this.maxBounds.y + this.location.y)
                return false;

            if (pos.y + height - 1 < this.minBounds.y + this.location.y)
                return false;
            return true;
    }
}
