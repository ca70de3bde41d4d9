// Stand-in for the TSGUI framework's ReadOnlyAttribute (TSGUI.Credits): an inspector marker showing a
// serialized field without letting it be edited; nothing to do headless.
using System;

namespace TSGUI.Credits
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ReadOnlyAttribute : Attribute
    {
    }
}
