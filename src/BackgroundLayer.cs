/*
 * Serializable description of one background layer: its sprite, vertical and depth placement, and
 * a scale where zero defers to the biome default.
 */
using System;
using UnityEngine;

[Serializable]
public struct BackgroundLayer {
    public Sprite sprite;
    public float yPosition;
    public float zPosition;
    public float scaleFactor;

    public BackgroundLayer(Sprite sprite, float yPosition, float zPosition, float scaleFactor) {
        this.sprite = sprite;
        this.yPosition = yPosition;
        this.zPosition = zPosition;
        this.scaleFactor = scaleFactor;
    }
}
