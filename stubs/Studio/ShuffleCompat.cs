// Compatibility twin of Renrovio.CoolUtils.ListUtils.Shuffle in the global namespace: .NET 10 adds
// System.Linq.Enumerable.Shuffle (absent from Unity's class library), which would tie with the library's; extension
// methods of the global namespace are looked up before those of imported namespaces, so this one is taken.
using System.Collections.Generic;

public static class ListUtilsShuffle
{
    public static List<T> Shuffle<T>(this IEnumerable<T> s) => Renrovio.CoolUtils.ListUtils.Shuffle(s);
}
