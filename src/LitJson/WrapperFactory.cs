#region Header
/**
 * WrapperFactory.cs
 *   Delegate definition for generating wrapper objects when
 *   reading JSON data into custom object structures
 **/
#endregion

namespace LitJson
{
    /// <summary>
    /// Creates an empty wrapper for the reader to fill.
    /// </summary>
    public delegate IJsonWrapper WrapperFactory ();
}
