#region Header
/**
 * PropertyMetadata.cs
 *   Stores information about JSON object properties
 **/
#endregion

using System;
using System.Reflection;

namespace LitJson
{
    /// <summary>
    /// Cached reflection data for one member, marking field or property.
    /// </summary>
    internal struct PropertyMetadata
    {
        public MemberInfo Info;
        public bool       IsField;
        public Type       Type;
    }
}
