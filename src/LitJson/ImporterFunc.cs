#region Header
/**
 * ImporterFunc.cs
 *   Delegate for reading custom JSON representation
 **/
#endregion

namespace LitJson
{
    /// <summary>
    /// Converts a read JSON value into another type.
    /// </summary>
    internal delegate object ImporterFunc (object input);
    public delegate TValue ImporterFunc<TJson, TValue> (TJson input);
}
