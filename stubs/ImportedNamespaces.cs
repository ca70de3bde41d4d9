// Placeholders for namespaces that src imports (a `using` line) but whose types no line of src uses. Each
// namespace only needs to exist for the `using` to compile; the empty internal class declares it.

namespace UniRx { internal static class NamespacePlaceholder { } }
namespace SimpleJSON { internal static class NamespacePlaceholder { } }
namespace Pixelplacement { internal static class NamespacePlaceholder { } }
namespace Devdog.General { internal static class NamespacePlaceholder { } }
namespace Devdog.Rush { internal static class NamespacePlaceholder { } }
namespace ZalteNo.Localization { internal static class NamespacePlaceholder { } }
namespace TSUnity { internal static class NamespacePlaceholder { } }
namespace TSSpil { internal static class NamespacePlaceholder { } }
namespace TS.Common.Http { internal static class NamespacePlaceholder { } }
namespace TS.Common.Http.Runtime.Webrequest { internal static class NamespacePlaceholder { } }
namespace Origin.Asynchronous.Promise { internal static class NamespacePlaceholder { } }
namespace Asynchronous.AsyncFunction { internal static class NamespacePlaceholder { } }
namespace Refactoring.Core { internal static class NamespacePlaceholder { } }
namespace Service { internal static class NamespacePlaceholder { } }
namespace BuildInfo { internal static class NamespacePlaceholder { } }
namespace AssetDataSerialization { internal static class NamespacePlaceholder { } }
