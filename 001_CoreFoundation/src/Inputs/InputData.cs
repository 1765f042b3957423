using UnityEngine;

namespace CoreFoundation.Inputs
{
    /// <summary>
    /// 一次输入（鼠标按键或触摸）的数据
    /// </summary>
    public class InputData
    {
        /// <summary>
        /// Mouse button index or touch finger id.
        /// </summary>
        public int Id { get; private set; }

        /// <summary>
        /// Where the press began; the current position for a down or up input.
        /// </summary>
        public Vector3 Start { get; private set; }

        public Vector3 Current { get; private set; }

        /// <summary>
        /// Time.realtimeSinceStartup when the input was made.
        /// </summary>
        public float Time { get; private set; }

        /// <summary>
        /// True for an ongoing hold or swipe, false for its first frame or another gesture.
        /// </summary>
        public bool Continued { get; private set; }

        public InputData(int id, Vector3 current) : this(id, current, current, false)
        {
        }

        public InputData(int id, Vector3 current, Vector3 start, bool continued = false)
        {
            this.Id = id;
            this.Current = current;
            this.Start = start;
            this.Continued = continued;
            this.Time = UnityEngine.Time.realtimeSinceStartup;
        }
    }
}
