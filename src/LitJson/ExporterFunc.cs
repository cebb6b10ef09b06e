#region Header
/**
 * ExporterFunc.cs
 *   Delegate for writing custom JSON data
 **/
#endregion

namespace LitJson
{
    /// <summary>
    /// Writes a custom JSON form of an object to the writer.
    /// </summary>
    internal delegate void ExporterFunc (object obj, JsonWriter writer);
    public delegate void ExporterFunc<T> (T obj, JsonWriter writer);
}
