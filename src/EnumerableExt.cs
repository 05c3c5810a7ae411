using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The project's eager Select on any sequence (the helper library's SelectImmediate takes only lists).
/// </summary>
public static class EnumerableExt
{
    public static List<R> SelectImmediateExt<T, R>(this IEnumerable<T> source, Func<T, R> selector) => source.Select(selector).ToList();
}
