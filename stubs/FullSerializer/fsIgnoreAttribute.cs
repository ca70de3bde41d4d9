// Stand-in for FullSerializer's fsIgnoreAttribute: marks a member the FullSerializer serializer skips. Only
// the marker is needed (the code serializes with Newtonsoft.Json, which reads its own JsonIgnore).
using System;

namespace FullSerializer
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class fsIgnoreAttribute : Attribute
    {
    }
}
