/*
 * Data asset describing a sprite atlas: an ID, a static flag, the source texture, and sprite
 * entries grouped by tag. Each group carries its width and size values and a list of SpriteInfor
 * records that hold a sprite's rect, pivot, UVs and Sprite reference.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using CoreFoundation;

namespace ExtraFoundation.Components
{
    [Pair("Lua", "SpriteAsset")]
    public class SpriteAsset : ScriptableObject
    {
        public int ID;

        public bool _IsStatic;

        public Texture texSource;

        public List<SpriteInforGroup> listSpriteGroup;

        public int GroupCount { get { return listSpriteGroup.Count; } }

        /// <summary>
        /// Indexes the list directly, so an out-of-range index throws rather than returning null.
        /// </summary>
        public SpriteInforGroup GetGroup(int index)
        {
            SpriteInforGroup s = listSpriteGroup[index];
            if (s == null)
                return null;
            return s;
        }
    }

    [Serializable]
    public class SpriteInfor
    {

        public int ID;

        public string name;

        public Vector2 pivot;

        public Rect rect;

        public Sprite sprite;

        public string tag;

        public Vector2[] uv;
    }

    [Serializable]
    [Pair("Lua", "SpriteInforGroup")]
    public class SpriteInforGroup
    {
        public string tag = "";
        public List<SpriteInfor> listSpriteInfor = new List<SpriteInfor>();
        public float width = 1.0f;
        public float size = 24.0f;

        public Sprite GetSprite(int index)
        {
            return listSpriteInfor[index].sprite;
        }
    }
}
