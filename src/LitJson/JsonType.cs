#region Header
/**
 * JsonData.cs
 *   Generic type to hold JSON data (objects, arrays, and so on). This is
 *   the default type returned by JsonMapper.ToObject().
 **/
#endregion

namespace LitJson
{
    /// <summary>
    /// Kind of value a JSON node holds; None before one is set.
    /// </summary>
    public enum JsonType {
        None,

        Object,
        Array,
        String,
        Int,
        Long,
        Single,
        Double,
        Boolean
    }
}
