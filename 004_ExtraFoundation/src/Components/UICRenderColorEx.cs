/*
 * Keeps the sibling CanvasRenderer's color equal to the serialized color: it is applied on enable,
 * on each SetColor that changes it, and in every Update while not playing, so edit-mode inspector
 * changes show.
 */
using UnityEngine;

namespace ExtraFoundation.Components
{
    [RequireComponent(typeof(CanvasRenderer))]
    [ExecuteInEditMode]
    [AddComponentMenu("MelvaLio/Extra/UICRenderColorEx")]
    public class UICRenderColorEx : MonoBehaviour
    {
        CanvasRenderer cRender = null;

        [SerializeField] Color color = Color.white;

        public Color CurColor
        {
            get
            {
                return color;
            }
            set
            {
                SetColor(value);
            }
        }

        public void SetColor(Color c)
        {
            // Equal colors are skipped, so repeated sets do not touch the renderer.
            if (color == c)
                return;
            color = c;
            cRender.SetColor(color);
        }

        void Awake()
        {
            if (null == cRender)
                cRender = gameObject.GetComponent<CanvasRenderer>();
        }

        void Update()
        {
            if (Application.isPlaying)
                return;
            cRender.SetColor(color);
        }

        void OnEnable()
        {
            cRender.SetColor(color);
        }
    }
}
