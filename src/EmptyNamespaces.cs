// The maker's own namespaces that scripts import but take no type from (Bush.cs, BearTrap.cs, AudioSourceManagerLink.cs); a `using` needs a type in each.
namespace Prion { internal static class EmptyNamespace { } }
namespace LevelGeneration { internal static class EmptyNamespace { } }
namespace CalvonexGraphics { internal static class EmptyNamespace { } }
