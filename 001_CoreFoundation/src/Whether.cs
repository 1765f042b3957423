/*
 * Accumulates a boolean result from a series of Succeed and Failed reports, with the Mode deciding
 * how each report combines with the current Value. And keeps true only if no failure is reported,
 * Or turns true once any success is reported, and Override lets the latest report win.
 */
namespace CoreFoundation
{
    /// <summary>
    /// 简单逻辑操作
    /// </summary>
    public class Whether
    {
        /// <summary>
        /// 使用方式
        /// </summary>
        public enum Mode
        {
            And, //同时决定
            Or, //存在满足状态的情况就为true
            Override, //直接覆盖
        }

        /// <summary>
        /// The mode is fixed at construction; Value is the only state that changes afterwards.
        /// </summary>
        private Mode mode = Mode.Override;

        /// <summary>
        /// 检测结果
        /// </summary>
        public bool Value { get; private set; }

        /// <summary>
        /// 根据初始结果构建, 使用覆盖模式
        /// </summary>
        public Whether(bool val)
        {
            this.mode = Mode.Override;
            this.Value = val;
        }

        /// <summary>
        /// 根据模式和初始结果构建
        /// </summary>
        public Whether(Mode mode, bool val)
        {
            this.mode = mode;
            this.Value = val;
        }

        /// <summary>
        /// 不满足条件
        /// </summary>
        public void Failed()
        {
            switch (this.mode)
            {
                case Mode.And:
                    // And: a failure forces false and a success leaves the value, e.g. starting
                    // true then Succeed, Failed, Succeed ends false.
                    this.Value &= false;
                    break;
                case Mode.Or:
                    // Or: a failure leaves the value as it is, so one earlier success keeps it
                    // true.
                    this.Value = this.Value;
                    break;
                default:
                    // Override (the default branch): the latest report sets the value directly.
                    this.Value = false;
                    break;
            }
        }

        /// <summary>
        /// 满足条件
        /// </summary>
        public void Succeed()
        {
            switch (this.mode)
            {
                case Mode.And:
                    // And: a success cannot undo an earlier failure.
                    this.Value = this.Value;
                    break;
                case Mode.Or:
                    // Or: any success makes the result true.
                    this.Value |= true;
                    break;
                default:
                    this.Value = true;
                    break;
            }
        }
    }
}
