namespace Utils.Common.Localization;

using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Resources;
using System.Windows.Forms;

/// <summary>Применяется для перечислений. Указывает порядок позиции в списке</summary>
[AttributeUsage(AttributeTargets.Field)]
public class EnumOrderAttribute : Attribute
{
	private readonly int _order;

	/// <summary>Создать атрибут</summary>
	/// <param name="order">Порядковый номер позиции в списке</param>
	public EnumOrderAttribute(int order)
	{
		_order = order;
	}

	/// <summary>Порядковый номер позиции в списке</summary>
	public int Order => _order;
}

/// <summary>Локализованная категория в обозревателе свойств</summary>
public class LocalizedCategoryAttribute : CategoryAttribute
{
	private readonly string _resourceName;
	private readonly FieldInfo _fieldInfo;
	private readonly ResourceManager _resMgr;

	/// <summary>Создать атрибут категории</summary>
	/// <param name="type">Тип к локализуемому имени (обычно тип формы)</param>
	/// <param name="resourceName">Название ключа для локализуемого имени</param>
	public LocalizedCategoryAttribute(Type type, string resourceName) : base(resourceName)
	{
		_resourceName = resourceName;
		_resMgr = new(type.FullName, type.Assembly);
		// CategoryAttribute caches its localized text behind this private flag; it is null if the
		// framework lacks that field, hence the ?. below.
		_fieldInfo = typeof (CategoryAttribute).GetField("localized", BindingFlags.NonPublic | BindingFlags.Instance);
	}

	/// <summary>Локализованное имя категории</summary>
	public string Category => _resMgr.GetString(_resourceName, System.Globalization.CultureInfo.CurrentCulture);

	/// <summary>Получить локализованное имя категории</summary>
	/// <param name="value">Имя категории</param>
	/// <returns>Локализованное имя категории</returns>
	protected override string GetLocalizedString(string value)
	{
		// Clears the cached flag on every call so the category is looked up again in the current
		// culture rather than frozen at first use.
		_fieldInfo?.SetValue(this, false);

		// A missing key makes ResourceManager return null rather than throwing.
		return _resMgr.GetString(_resourceName, System.Globalization.CultureInfo.CurrentCulture);
	}
}

/// <summary>Локализованное описание</summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field)]
public class LocalizedDescriptionAttribute : DescriptionAttribute
{
	private readonly Type _type;
	private readonly string _resourceName;

	/// <summary>Создать атрибут описания</summary>
	/// <param name="type">Тип к сборке локализованных ресурсов</param>
	/// <param name="resourceName">Название ключа для локализуемого имени</param>
	public LocalizedDescriptionAttribute(Type type, string resourceName)
	{
		_type = type;
		_resourceName = resourceName;
	}

	/// <summary>Локализуемое имя</summary>
	public override string Description => new ResourceManager(_type.FullName, _type.Assembly).GetString(_resourceName, System.Globalization.CultureInfo.CurrentCulture);
}

/// <summary>Локализованное отображаемое имя</summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Method | AttributeTargets.Event)]
public class LocalizedDisplayNameAttribute : DisplayNameAttribute
{
	private readonly Type _type;
	private readonly string _resourceName;

	/// <summary>Создать атрибут описания</summary>
	/// <param name="type">Тип к сборке локализованных ресурсов</param>
	/// <param name="resourceName">Название ключа для локализуемого имени</param>
	public LocalizedDisplayNameAttribute(Type type, string resourceName)
	{
		_type = type;
		_resourceName = resourceName;

	}

	/// <summary>Локализуемое имя</summary>
	public override string DisplayName => new ResourceManager(_type.FullName, _type.Assembly).GetString(_resourceName, System.Globalization.CultureInfo.CurrentCulture);
}

/// <summary>Дескриптор свойства с локализуемыми ресурсами</summary>
public sealed class LocalizedOnlyPropertyDescriptor : PropertyDescriptor
{
	private readonly PropertyDescriptor _propDesc;

	/// <summary>Создать дескриптор свойства с локализуемыми ресурсами</summary>
	/// <param name="propDesc">Описание свойства</param>
	public LocalizedOnlyPropertyDescriptor(PropertyDescriptor propDesc) 
		: base((MemberDescriptor) propDesc)
	{
		_propDesc = propDesc;
	}

	/// <summary>Получить название категории</summary>
	public override string Category
	{
		get
		{
			// Reading Category from the attribute itself lets a localized subclass supply the text
			// for the current culture.
			var categoryAttr = _propDesc.Attributes.OfType<CategoryAttribute>().FirstOrDefault();

			return categoryAttr != null ? categoryAttr.Category : _propDesc.Category;
		}
	}

	/// <summary>Отображаемое имя</summary>
	public override string DisplayName => _propDesc.DisplayName;

	/// <summary>Получить тип компонента, к которому привязано данное свойство</summary>
	public override Type ComponentType => _propDesc.ComponentType;

	/// <summary>Получить значение, позволяющее определить, является ли данное свойство предназначенным только для чтения</summary>
	public override bool IsReadOnly => _propDesc.IsReadOnly;

	/// <summary>Получить тип свойства для данного параметра</summary>
	public override Type PropertyType => _propDesc.PropertyType;

	/// <summary>Получить коллекцию атрибутов описания свойства</summary>
	public override AttributeCollection Attributes => _propDesc.Attributes;

	/// <summary>Возвращает, можно ли сбросить значение свойства для указанного компонента</summary>
	/// <param name="component">Компонент</param>
	/// <returns>
	/// В противном случае <see langword="false" />. Если <paramref name="component" /> имеет значение <see langword="null" />, обычно используется <see langword="true" />.
	/// </returns>
	public override bool CanResetValue(object component)
	{
		return _propDesc.CanResetValue(component);
	}

	/// <summary>Получает текущее значение свойства</summary>
	/// <param name="component">Компонент</param>
	/// <returns>
	/// Значение для свойства <paramref name="component" />  Если <paramref name="component" /> имеет значение <see langword="null" />, значение свойства <see langword="null" />.
	/// </returns>
	public override object GetValue(object component)
	{
		return _propDesc.GetValue(component);
	}

	/// <summary>Сбрасывает значение поля</summary>
	/// <param name="component">Компонент</param>
	public override void ResetValue(object component)
	{
		_propDesc.ResetValue(component);
	}

	/// <summary>Устанавливает значения</summary>
	/// <param name="component">Компонент</param>
	/// <param name="value">Новое значение</param>
	public override void SetValue(object component, object value)
	{
		_propDesc.SetValue(component, value);
	}

	/// <summary>Возвращает значения, это указывает, следует ли сериализовать значение для данной привязки</summary>
	/// <param name="component">Компонент</param>
	/// <returns>
	/// В противном случае <see langword="false" />. Если <paramref name="component" /> имеет значение <see langword="null" />, будет использовано <see langword="false" />.
	/// </returns>
	public override bool ShouldSerializeValue(object component)
	{
		return _propDesc.ShouldSerializeValue(component);
	}
}
