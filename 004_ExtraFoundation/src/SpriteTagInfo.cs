/*
 * Field-only container: id, tag string, size, position and UV arrays.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpriteTagInfo {
    public int _ID;
    public string _Tag;
    public Vector2 _Size;
    public Vector3[] _Pos;
    public Vector2[] _UV;
}
