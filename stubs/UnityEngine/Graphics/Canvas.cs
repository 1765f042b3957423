// Stand-in for the Unity engine's Canvas and CanvasRenderer (UnityEngine): hold their sorting, camera, colour and
// mesh; nothing is drawn.
namespace UnityEngine
{
    public partial class Canvas : Behaviour
    {
        private static Material defaultMaterial;

        public Camera worldCamera { get; set; }

        public bool overrideSorting { get; set; }

        public int sortingOrder { get; set; }

        /// <summary>The highest Canvas among this object and its parents.</summary>
        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform.parent; t != null; t = t.parent)
                {
                    Canvas c = t.GetComponent<Canvas>();
                    if (c != null)
                    {
                        root = c;
                    }
                }

                return root;
            }
        }

        /// <summary>One shared material for UI drawing, made on first use.</summary>
        public static Material GetDefaultCanvasMaterial()
        {
            if (defaultMaterial == null)
            {
                defaultMaterial = new Material(Shader.Find("UI/Default")) { name = "Default UI Material" };
            }

            return defaultMaterial;
        }
    }

    public partial class CanvasRenderer : Component
    {
        private Color color = Color.white;
        private Mesh mesh;

        public bool cull { get; set; }

        public int absoluteDepth { get; set; } = -1;

        public void SetColor(Color color)
        {
            this.color = color;
        }

        public Color GetColor()
        {
            return color;
        }

        public void SetMesh(Mesh mesh)
        {
            this.mesh = mesh;
        }

        /// <summary>Stand-in only: the mesh last set.</summary>
        public Mesh GetMesh()
        {
            return mesh;
        }
    }
}
