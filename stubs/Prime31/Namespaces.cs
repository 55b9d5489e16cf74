// Stand-in for the Prime31 namespaces P31 and P31RestKit, which the scripts import but take no type from.
namespace P31 { internal static class StandInNamespace { } }
namespace P31RestKit { internal static class StandInNamespace { } }
