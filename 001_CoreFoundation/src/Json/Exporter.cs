using LitJson;

namespace CoreFoundation.Json
{
    /// <summary>
    /// Exporter func.
    /// </summary>
    public delegate void ExporterFunc<T>(T obj, JsonWriter writer);

    /// <summary>
    /// 导出者功能
    /// </summary>
    internal delegate void ExporterFunc(object obj, JsonWriter writer);
}
