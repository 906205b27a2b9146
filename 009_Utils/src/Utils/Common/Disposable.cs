/*
 * Base class for disposable objects, where derived classes override OnDisposeManaged and
 * OnDisposeNative. Dispose runs both hooks under a lock, once, and suppresses finalization. If
 * Dispose is never called, the finalizer runs only the native hook.
 */
using System;

namespace Utils.Common
{
    public class Disposable : IDisposable
    {
        #region 公开成员

        /// <summary>
        /// 获取是否已经被释放过。
        /// </summary>
        public Boolean IsDisposed { get; private set; }

        /// <summary>
        /// 释放本对象实例。
        /// </summary>
        public void Dispose()
        {
            lock (this._syncRoot)
            {
                if (IsDisposed)
                {
                    return;
                }

                OnDisposeManaged();
                OnDisposeNative();
                // Set after both hooks, so a hook that throws leaves the object undisposed and a
                // later Dispose runs both hooks again.
                IsDisposed = true;

                GC.SuppressFinalize(this);
            }
        }
        #endregion

        #region 对象方法

        /// <summary>
        /// 要求派生类对象释放在托管内存的资源。
        /// </summary>
        protected virtual void OnDisposeManaged()
        {
        }

        /// <summary>
        /// 要求派生类对象释放在非托管内存的资源。
        /// </summary>
        protected virtual void OnDisposeNative()
        {
        }

        /// <summary>
        /// Skips the managed hook and writes any exception from the native hook to Trace, so it
        /// does not escape the finalizer thread.
        /// </summary>
        ~Disposable()
        {
            try
            {
                OnDisposeNative();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex);
            }
        }
        #endregion

        #region 字段

        private readonly Object _syncRoot = new Object();
        #endregion
    }
}
