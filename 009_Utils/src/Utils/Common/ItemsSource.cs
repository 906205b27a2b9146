namespace Utils.Common;

using System;
using System.Collections.Generic;

/// <summary>Название и значение перечисления</summary>
public abstract class ItemsSource
{
    /// <summary>Получить значения перечисления</summary>
    /// <returns>Название и значения перечисления</returns>
    public abstract IEnumerable<Tuple<string, object>> GetValues();
}
