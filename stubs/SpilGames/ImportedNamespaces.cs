// Stand-in for SDK namespaces that src files import (a `using` line) but take nothing from: an empty internal
// marker makes each namespace exist, so those `using` lines resolve. No members.
namespace SpilGames.Unity.Core { internal static class NamespacePlaceholder { } }
namespace SpilGames.Unity.Localization { internal static class NamespacePlaceholder { } }
namespace SpilGames.Unity.Assets.SharedCodeBase.Localization { internal static class NamespacePlaceholder { } }
namespace SpilGames.Unity.Assets.SharedCodeBase.Utils { internal static class NamespacePlaceholder { } }
