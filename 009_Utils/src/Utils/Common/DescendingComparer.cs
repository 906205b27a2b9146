/*
 * Reverses the natural order of T by negating CompareTo, so sorting with it puts the largest items
 * first.
 */
using System;
using System.Collections.Generic;

namespace Utils.Common
{
    /// <summary>
    /// 对指定类型进行降序排序。
    /// </summary>
    /// <typeparam name="T">用于比较的类型。</typeparam>
    public class DescendingComparer<T> : IComparer<T>
        where T : IComparable<T>
    {
        #region IComparer<T> Members

        /// <summary>
        /// 比较输入并将输出降序排序。
        /// </summary>
        public Int32 Compare(T x, T y)
        {
            return -x.CompareTo(y);
        }

        #endregion
    }
}
