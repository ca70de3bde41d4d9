// Stand-in for the engine's script attributes (UnityEngine): editor and serializer markers. SerializeField is read by
// Instantiate's copy and JsonUtility, RequireComponent by AddComponent; the others are plain markers.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class HideInInspector : Attribute
    {
    }

    public sealed class HeaderAttribute : Attribute
    {
        /// <summary>
        /// The text is dropped here, while Unity's HeaderAttribute keeps it as its header field.
        /// </summary>
        public HeaderAttribute(string header) { }
    }

    public sealed class RangeAttribute : Attribute
    {
        /// <summary>
        /// Both bounds are dropped here, while Unity's RangeAttribute keeps them as min and max.
        /// </summary>
        public RangeAttribute(float min, float max) { }
    }

    public sealed class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip) { }
    }

    public sealed class SpaceAttribute : Attribute
    {
    }

    public sealed class ColorUsageAttribute : Attribute
    {
        public ColorUsageAttribute(bool showAlpha, bool hdr, float minBrightness, float maxBrightness, float minExposureValue, float maxExposureValue) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        internal readonly Type[] Types;

        /// <summary>
        /// Unity also offers a three-type constructor, which is missing here.
        /// </summary>
        public RequireComponent(Type requiredComponent) { Types = new[] { requiredComponent }; }

        public RequireComponent(Type requiredComponent, Type requiredComponent2) { Types = new[] { requiredComponent, requiredComponent2 }; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DisallowMultipleComponent : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string menuName { get; set; }

        public string fileName { get; set; }
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class ContextMenu : Attribute
    {
        public ContextMenu(string itemName) { }
    }
}
