using System.Collections.Generic;

namespace CoreFoundation.Variables
{
    /// <summary>
    /// 命名了的数据库
    /// </summary>
    public interface INamedDatabase
    {
		/// <summary>
		/// 获得数据库名字
		/// </summary>
		string DatabaseName { get; }

        /// <summary>
        /// 根据变量ID获得变量名
        /// </summary>
        /// <param name="id">Identifier.</param>
        string GetVariableName(int id);

        /// <summary>
        /// 设置变量名
        /// </summary>
        /// <param name="id">Identifier.</param>
        /// <param name="name">Name.</param>
        void SetVariableName(int id, string name);

        /// <summary>
        /// 获得变量
        /// </summary>
        NamedVariable GetVariable(int id);

        /// <summary>
        /// 获得变量
        /// </summary>
        NamedVariable GetVariable(string name);

        /// <summary>
        /// 添加变量
        /// </summary>
        /// <param name="type">The type of the variable.</param>
        /// <param name="name">Name.</param>
        NamedVariable AddVariable(NamedVariableType type, string name);
        
        /// <summary>
        /// Removes the variable.
        /// </summary>
        /// <param name="id">Identifier.</param>
        bool RemoveVariable(int id);

        /// <summary>
        /// 获取变量列表
        /// </summary>
        /// <param name="variableList">变量的列表</param>
        void GetVariableList(List<NamedVariable> variableList);

        /// <summary>
        /// 获取变量列表
        /// </summary>
        /// <param name="variableList">变量的列表</param>
        void GetVariableList(NamedVariableType type, List<NamedVariable> variableList);
    }
}
