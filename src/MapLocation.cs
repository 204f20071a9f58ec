using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Places a loaded map at an offset in planet coordinates, and loads its block data lazily the
/// first time it is accessed.
/// </summary>
public class MapLocation {
    public System.Collections.Generic.Dictionary<int, MapBlockData> mapData = new System.Collections.Generic.Dictionary<int, MapBlockData>();
    public string name;
    public Vector2i location;
    public Color32 lightColor1;
    public Color32 lightColor2;
    public Color32 lightColor3;
    public Color32 lightColor4;
    public Color32 lightColor5;
    public string musicName;
    public string ambientName;
    public Map.AudioSnapshot audioSnapshot;

    bool loaded;

    public MapLocation(string name, Vector2i location) {
        this.name = name;
        this.location = location;
    }

    public Dictionary<int, MapBlockData> GetMap(RegionGenerator rg) {
        // The lock ensures the map is loaded only once when several threads ask at the same time;
        // both methods lock the same object.
        lock (this) {
            if (!loaded) {
                // The loaded flag is set only after LoadMap returns, so a load that throws will be
                // retried on the next call.
                Map.LoadMap(rg.loadedMaps[name].path, rg, location, this);
                loaded = true;
            }
            return mapData;
        }
    }

    public bool TryGetMapBlockData(Vector2i coord, out MapBlockData data, RegionGenerator rg) {
        lock (this) {
            try {
                // Block keys are relative to this location, so the world coordinate is shifted by
                // location before being converted to a key.
                if (GetMap(rg).TryGetValue(Utils.ConvertToKeySigned(coord - location), out data)) {
                    return true;
                }
            } catch (System.NullReferenceException e) {
                Debug.LogError(e.GetType().FullName + "\n" + e.StackTrace);
            }
            data = default(MapBlockData);
            return false;
        }
    }

    /// <summary>
    /// Checks if two locations are colliding with each other.
    /// </summary>
    /// <returns>True if the locations are colliding, false otherwise.</returns>
    /// <param name="loc">Second location.</param>
    /// <param name="rg">Region generator.</param>
    public bool CheckIntersection(MapLocation loc, RegionGenerator rg) {
        MapInfo a = rg.loadedMaps[this.name];
        MapInfo b = rg.loadedMaps[loc.name];
        // Bounds are inclusive: maps whose edges touch on the same tile count as intersecting.
        if (a.maxBounds.x + this.location.x < b.minBounds.x + loc.location.x)
            return false;
        // or is greater than
        else if (a.minBounds.x + this.location.x > b.maxBounds.x + loc.location.x)
            return false;

        // If one rectangle is on top of other
        if (a.maxBounds.y + this.location.y < b.minBounds.y + loc.location.y)
            return false;
        // or is to the bottom of
        else if (a.minBounds.y + this.location.y > b.maxBounds.y + loc.location.y)
            return false;

        return true;
    }

    /// <summary>
    /// Checks if a planetary position is inside the bounds of the map.
    /// </summary>
    /// <returns><c>true</c> if this instance is inside bounds the specified planetCoord; otherwise, <c>false</c>.</returns>
    /// <param name="planetCoord">Planet coord.</param>
    /// <param name="rg">Region generator.</param>
    public bool IsInsideBounds(Vector2i planetCoord, RegionGenerator rg) {
        MapInfo a = rg.loadedMaps[this.name];

        // Bounds are inclusive on every side, and are taken from the shared MapInfo offset by this
        // placement.
        if (planetCoord.x > a.maxBounds.x + this.location.x)
            return false;

        if (planetCoord.x < a.minBounds.x + this.location.x)
            return false;

        if (planetCoord.y > a.maxBounds.y + this.location.y)
            return false;

        if (planetCoord.y < a.minBounds.y + this.location.y)
            return false;
        return true;
    }
}
