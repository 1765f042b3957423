/*
 * Mesh effect that recolours every vertex of a UI graphic from a Gradient by its position along
 * one axis. ModifyMesh finds the lowest and highest vertex coordinate on the chosen axis and maps
 * each vertex to a fraction between them. It shifts that fraction by Offset and writes the
 * evaluated colour back, replacing the graphic's vertex colours.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ExtraFoundation.Components
{
    [AddComponentMenu("UI/Effects/Gradient")]
    public class UIGradient : BaseMeshEffect
    {
        public enum Type { Vertical, Horizontal }

        public Gradient gradient;
        public Type GradientType = Type.Vertical;
        /// <summary>
        /// Subtracted from the fraction before evaluation; with 0.25, a vertex halfway along takes
        /// the colour at 0.25.
        /// </summary>
        [Range(-1, 1)]
        public float Offset = 0;

        List<UIVertex> vertexList = new List<UIVertex>();

        public override void ModifyMesh(VertexHelper helper)
        {
            if (!IsActive() || helper.currentVertCount == 0)
                return;

            vertexList.Clear();
            // The vertex stream is read only to find the extent; colours are written through
            // PopulateUIVertex and SetUIVertex on the helper's own vertices.
            helper.GetUIVertexStream(vertexList);

            int verticesNumber = vertexList.Count;
            switch (GradientType)
            {
                case UIGradient.Type.Vertical:
                    {
                        float start = vertexList[0].position.y;
                        float end = vertexList[0].position.y;
                        float tmp = 0;

                        for (int i = verticesNumber - 1; i >= 1; --i)
                        {
                            tmp = vertexList[i].position.y;
                            if (tmp > end)
                                end = tmp;
                            else if (tmp < start)
                                start = tmp;
                        }

                        // Reciprocal of the extent, so each vertex needs one multiply; for y from
                        // -50 to 50, a vertex at y 0 maps to 0.5 before Offset is subtracted and
                        // Gradient.Evaluate is called.
                        var TotalHeight = 1f / (end - start);

                        UIVertex uiVertex = new UIVertex();
                        for (int i = 0; i < helper.currentVertCount; ++i)
                        {
                            helper.PopulateUIVertex(ref uiVertex, i);
                            uiVertex.color = gradient.Evaluate((uiVertex.position.y - start) * TotalHeight - Offset);
                            helper.SetUIVertex(uiVertex, i);
                        }
                    }
                    break;
                case UIGradient.Type.Horizontal:
                    {
                        float start = vertexList[0].position.x;
                        float end = vertexList[0].position.x;
                        float tmp = 0f;

                        for (int i = verticesNumber - 1; i >= 1; --i)
                        {
                            tmp = vertexList[i].position.x;
                            if (tmp > end)
                                end = tmp;
                            else if (tmp < start)
                                start = tmp;
                        }

                        // Same mapping on x, with the left edge at 0 and the right edge at 1.
                        var TotalWeight = 1f / (end - start);
                        UIVertex uiVertex = new UIVertex();
                        for (int i = 0; i < helper.currentVertCount; ++i)
                        {
                            helper.PopulateUIVertex(ref uiVertex, i);
                            uiVertex.color = gradient.Evaluate((uiVertex.position.x - start) * TotalWeight - Offset);
                            helper.SetUIVertex(uiVertex, i);
                        }
                    }
                    break;
            }
        }
    }
}
