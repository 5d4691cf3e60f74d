using System;
using System.Collections.Generic;
using UnityEngine;

public class ShojiScreenBackground : MonoBehaviour {
    public Material material;
    public List<Texture2D> sprites = new List<Texture2D>();

    private int textureIndex;
    void Start() {
        UnityEngine.Random.InitState(DateTime.Now.Millisecond);
        // sprites must not be empty, because the first texture is applied on start.
        material.mainTexture = sprites[textureIndex];
    }

    void Update() {
        if (Input.GetKeyDown(KeyCode.I)) {
            textureIndex = (textureIndex + 1) % sprites.Count;
            material.mainTexture = sprites[textureIndex];
        }
    }
}
