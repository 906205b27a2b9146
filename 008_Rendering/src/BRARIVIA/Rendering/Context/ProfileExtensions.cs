using System;
using System.Linq;

using BRARIVIA.Rendering.Testing;

namespace BRARIVIA.Rendering.Context {
  /// <summary>
  /// Profiling extensions
  /// </summary>
  public static class ProfileExtensions {
    /// <summary>
    /// Wraps creation, conversions and create result.
    /// </summary>
    /// <typeparam name="T">The type of the wrapped result.</typeparam>
    /// <typeparam name="TP">The type of the conversion result.</typeparam>
    /// <param name="create">The creation delegate.</param>
    /// <param name="conversion">The conversion.</param>
    /// <returns>The result of operation with wraped result.</returns>
    public static Func<T,TP> Wrap<T,TP>(this Func<T,TP> create, Func<TP,TP> conversion) {
      // Conversion runs after create on every call, so each result passes through it exactly once.
      return (state) => conversion(create(state));
    }

    /// <summary>
    /// Wraps a create function so that its result is passed through all conversions in turn.
    /// </summary>
    /// <typeparam name="T">The type of the wrapped result.</typeparam>
    /// <param name="create">The create.</param>
    /// <param name="conversions">The conversions.</param>
    /// <returns>An wrapped create function which wraps and result of call and all conversions.</returns>
    public static Func<T> Wrap<T>(this Func<T> create, params Func<T,T>[] conversions) {
      // Conversions are applied left to right to a fresh create() result on each call; with no
      // conversions the result is returned as is. For example, conversions f then g give
      // g(f(create())).
      return () => conversions.
        Aggregate(create(), (agg, c) => c(agg));
    }

    /// <summary>
    /// Profiles to.
    /// </summary>
    /// <typeparam name="TResult">The type of the result.</typeparam>
    /// <param name="create">The create.</param>
    /// <param name="profiler">The profiler.</param>
    /// <returns>The result.</returns>
    public static Func<TResult> ProfileTo<TResult>(this Func<TResult> create, Profiler profiler) {
      // Each call builds a new proxy around a new object, so timings reach the shared profiler
      // rather than any single proxy.
      return () => new ProfilingProxy<TResult>(
        create(), profiler).GetProxyObject();
    }

    /// <summary>
    /// Profiles to.
    /// </summary>
    /// <typeparam name="T">The type of the t.</typeparam>
    /// <typeparam name="TResult">The type of the result.</typeparam>
    /// <param name="create">The create.</param>
    /// <param name="profiler">The profiler.</param>
    /// <returns>The result.</returns>
    public static Func<T, TResult> ProfileTo<T,TResult>(this Func<T,TResult> create, Profiler profiler) {
      // The argument goes straight to create; only the result is wrapped in a proxy.
      return (t) => new ProfilingProxy<TResult>(
        create(t), profiler).GetProxyObject();
    }

    /// <summary>
    /// Profiles to.
    /// </summary>
    /// <typeparam name="T1">The type of the t1.</typeparam>
    /// <typeparam name="T2">The type of the t2.</typeparam>
    /// <typeparam name="TResult">The type of the result.</typeparam>
    /// <param name="create">The create.</param>
    /// <param name="profiler">The profiler.</param>
    /// <returns>The result.</returns>
    public static Func<T1, T2, TResult> ProfileTo<T1, T2, TResult>(this Func<T1, T2, TResult> create, Profiler profiler) {
      // Both arguments are passed through unchanged in their original order.
      return (t1,t2) => new ProfilingProxy<TResult>(
        create(t1, t2), profiler).GetProxyObject();
    }

    /// <summary>
    /// Profiles to.
    /// </summary>
    /// <typeparam name="T1">The type of the t1.</typeparam>
    /// <typeparam name="T2">The type of the t2.</typeparam>
    /// <typeparam name="T3">The type of the t3.</typeparam>
    /// <typeparam name="TResult">The type of the result.</typeparam>
    /// <param name="create">The create.</param>
    /// <param name="profiler">The profiler.</param>
    /// <returns>The result.</returns>
    public static Func<T1, T2, T3, TResult> ProfileTo<T1, T2, T3, TResult>(
      this Func<T1, T2, T3, TResult> create, Profiler profiler) {
      // This has the same shape as the smaller overloads, with three arguments passed straight to
      // create.
      return (t1, t2, t3) => new ProfilingProxy<TResult>(
        create(t1, t2, t3), profiler).GetProxyObject();
    }

  }
}
