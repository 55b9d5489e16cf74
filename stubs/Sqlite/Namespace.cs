// Stand-in for Mono.Data.Sqlite (the namespace only: the scripts import it but use no type).
namespace Mono.Data.Sqlite { internal static class StandInNamespace { } }
