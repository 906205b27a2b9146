/*
 * Times method calls on a wrapped object. Calls made through the transparent proxy from
 * GetProxyObject arrive in Invoke, which starts a UnitWatcher kept in the profiler's Watchers
 * under the method name, calls the real method by reflection and stops the watcher.
 */
using System;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using BRARIVIA.Rendering.Context;
using Utils.Common.Collections;

namespace BRARIVIA.Rendering.Testing
{
  public class ProfilingProxy<T> : RealProxy
  {
    private readonly T _decorated;
    private readonly Profiler _profiler;
    private readonly Func<string, string> _methodGroup;

    public ProfilingProxy(T decorated, Profiler profiler, Func<string, string> methodGroup = null)
      : base(typeof(T))
    {
      if (decorated == null)
        throw new ArgumentNullException(nameof(decorated));
      if (profiler == null)
        throw new ArgumentNullException(nameof(profiler));

      _decorated = decorated;
      _profiler = profiler;
      _methodGroup = methodGroup;
    }

    public T GetProxyObject()
    {
      return (T)GetTransparentProxy();
    }

    public override IMessage Invoke(IMessage msg)
    {
      IMethodCallMessage call = msg as IMethodCallMessage;
      if (call == null)
        throw new InvalidOperationException("Message is not a method call.");

      MethodInfo method = call.MethodBase as MethodInfo;
      if (method == null)
        throw new InvalidOperationException("Called member is not a method.");

      // methodGroup can map several method names to one key so that they share a watcher.
      var name = _methodGroup == null ? call.MethodName : _methodGroup(call.MethodName);
      // While the profiler is Locked, no watcher is fetched or created and the call runs untimed.
      var profiler = _profiler.Locked ? null : _profiler.Watchers.GetOrAdd(name, n => new UnitWatcher(n));

      try
      {
        profiler?.Start();

        var ret = method.Invoke(_decorated, call.InArgs);

        profiler?.Stop();

        return new ReturnMessage(ret, null, 0, call.LogicalCallContext, call);
      }
      catch (Exception ex)
      {
        // Reflection wraps exceptions from the target in TargetInvocationException. Unwrapping it
        // returns the original exception to the proxy's caller.
        var tie = ex as TargetInvocationException;
        return new ReturnMessage(tie != null && tie.InnerException != null ? tie.InnerException : ex, call);
      }
    }
  }
}
