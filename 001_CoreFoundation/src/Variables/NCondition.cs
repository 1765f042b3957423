using System;
using UnityEngine;

namespace CoreFoundation.Variables
{
    /// <summary>
    /// 逻辑条件：按模式组合各个布尔操作数
    /// </summary>
    [Serializable]
    public class NCondition
    {
        [SerializeField] private NConditionMode mode = NConditionMode.Always;
        [SerializeField] private NBool[] operands = new NBool[0];

        /// <summary>
        /// Always and Never ignore the operands; And needs every operand true, Or any one, Xor an
        /// odd number of them, and Not none of them.
        /// </summary>
        public bool Test()
        {
            int count = 0;
            for (int i = 0; i < operands.Length; i++)
            {
                if (operands[i] != null && operands[i].Value)
                {
                    count++;
                }
            }

            switch (mode)
            {
                case NConditionMode.Never:
                    return false;

                case NConditionMode.And:
                    return count == operands.Length;

                case NConditionMode.Or:
                    return count > 0;

                case NConditionMode.Xor:
                    return count % 2 == 1;

                case NConditionMode.Not:
                    return count == 0;

                default:
                    return true;
            }
        }
    }
}
