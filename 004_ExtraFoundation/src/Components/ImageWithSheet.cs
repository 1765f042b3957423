/*
 * Plays a sprite sheet on a UGUI Image by rewriting vertex UVs, not by swapping sprites.
 * OnPopulateMesh keeps the base mesh's original vertices and a private VertexHelper copy of it.
 * Update advances a frame counter from elapsed time. When the frame changes, it recomputes the
 * cell's UV offset and size and pushes a remapped mesh straight to the CanvasRenderer.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Reflection;

/// <summary>
/// 图片序列帧动画的UGUI图片  (从开始周而复始播放到截止序号, 非逆序)
/// </summary>
namespace ExtraFoundation.Components
{
	[AddComponentMenu("MelvaLio/Extra/Image With Sheet")]
	public class ImageWithSheet : Image
	{
		[SerializeField]
		private int tileX = 1;
		[SerializeField]
		private int tileY = 1;
		[SerializeField]
		private int start = 0;
		[SerializeField]
		private int end = 1;
		[SerializeField]
		private float speed = .1f;
		[SerializeField]
		private bool topStart = true; 

		/// <summary>
		/// Last frame applied; Update skips work while the computed frame equals it.
		/// </summary>
		private int index = 0;
		private float time = 0;
		/// <summary>
		/// Sprite's outer UV rect, as origin and size.
		/// </summary>
		private Rect textureRect = new Rect();
		/// <summary>
		/// x,y hold the cell origin as a fraction of the sheet and z,w the cell size; e.g. tileX 4,
		/// tileY 2 gives z 0.25, w 0.5.
		/// </summary>
		private Vector4 sheetUV = new Vector4();
		/// <summary>
		/// Unmodified base vertices; each frame remaps UVs from these, so offsets never accumulate.
		/// </summary>
		private List<UIVertex> verts = new List<UIVertex>();
		private VertexHelper fill = new VertexHelper();

		protected override void OnPopulateMesh(VertexHelper toFill)
		{
			base.OnPopulateMesh(toFill);
			toFill.GetUIVertexStream(verts);
			if(info == null)
			{
				return;
			}
			// Indices are read reflectively because VertexHelper does not expose them; they let
			// fill rebuild the same triangles.
			List<int> m_Indices = info.GetValue(toFill) as List<int>;
			verts.Clear();
			for(int i = 0, size = toFill.currentVertCount; i < size; ++i)
			{
				UIVertex vert = new UIVertex();
				toFill.PopulateUIVertex(ref vert, i);
				verts.Add(vert);
			}
			// Only copies are altered, so verts keeps the original UVs.
			ModifyUV(toFill, verts);
			fill.Clear();
			fill.AddUIVertexStream(verts, m_Indices);
		}

		private static FieldInfo info = null;

		protected override void OnEnable()
		{
			base.OnEnable();
			verts.Clear();
			if(info == null)
			{
				// Resolved once for all instances; if not found, OnPopulateMesh keeps the plain
				// base mesh.
				info = typeof(VertexHelper).GetField("m_Indices", BindingFlags.NonPublic | BindingFlags.Instance);
			}
		}

		/// <summary>
		/// Wraps v into [min, max]: start 0, end 3, tick 9 gives 0 + 9 % 4 = 1.
		/// </summary>
		private int Repeat(int min, int max, int v)
		{
			int len = max - min + 1;
			if(len == 0){
				return min;
			}
			return min + (v % len);
		}

		private void Update()
		{
			time += Time.deltaTime;
			int tindex = (int)(time / speed);
			int lIndex = Repeat(start, end, tindex);
			// The count check waits until OnPopulateMesh has filled both verts and fill.
			if(lIndex == index || overrideSprite == null || verts.Count != fill.currentVertCount){
				return;
			}
			index = lIndex;
			if(overrideSprite == null || verts.Count != fill.currentVertCount){
				return;
			}
			Vector4 outer = UnityEngine.Sprites.DataUtility.GetOuterUV(overrideSprite);
			textureRect.position = new Vector2(outer.x, outer.y);
			textureRect.size = new Vector2(outer.z - outer.x, outer.w - outer.y);

			// Frames run row by row: with tileX 4, index 5 is x 1, y 1.
			int x = index % tileX;
			int y = index / tileX;

			if(topStart){
				// Flips rows so frame 0 is the top row: tileY 2 turns y 1 into 0.
				y = tileY - 1 - y;
			}

			sheetUV.x = x * (1f / tileX); 
			sheetUV.y = y * (1f / tileY);
			sheetUV.z = 1 / (float)tileX; 
			sheetUV.w = 1 / (float)tileY;
			ModifyMesh();
		}

		/// <summary>
		/// Scales the UV's offset inside the sprite rect down to one cell and moves it to the
		/// cell's origin; rect (0,0,1,1), uv (1,1), sheetUV (0.25,0,0.25,0.5) gives (0.5,0.5).
		/// </summary>
		private Vector2 ComputeUv(Vector2 uv)
		{
			Vector2 leftBottom = uv - textureRect.position;
			uv.x = textureRect.position.x + textureRect.size.x * sheetUV.x + leftBottom.x * sheetUV.z;
			uv.y = textureRect.position.y + textureRect.size.y * sheetUV.y + leftBottom.y * sheetUV.w;
			return uv;
		}

		private void ModifyUV(VertexHelper toFill, List<UIVertex> verts)
		{
			for(int i = 0, size = verts.Count; i < size; ++i)
			{
				UIVertex vert = verts[i];
				vert.uv0 = ComputeUv(vert.uv0);
				toFill.SetUIVertex(vert, i);
			}
		}

		/// <summary>
		/// Uploads directly to skip a full graphic rebuild, which would reset UVs via
		/// OnPopulateMesh.
		/// </summary>
		private void ModifyMesh()
		{
			ModifyUV(fill, verts);
			fill.FillMesh(workerMesh);
			canvasRenderer.SetMesh(workerMesh);
		}
	}
}
