/*
 * Switches the application's theme by loading a resource dictionary from a URI set through an
 * attached property. Setting the property fires a change callback that passes the URI to
 * ApplyTheme. ApplyTheme does nothing if the URI's string matches CurrentTheme. Otherwise it
 * replaces the application's merged dictionaries with the loaded one, records the URI and raises
 * the static ThemeChanged event with a null sender.
 */
namespace OBVENO.View.Themes
{
	using Parts;
	using System.Collections.Generic;
	using System.Windows;
	using System.Windows.Controls;
	using System;

	public class ThemeSelector
	{
		public static IList<string> Themes
		{
			get
			{
				return ThemeSelector.themes;
			}
		}

		private static readonly IList<string> themes;

		public static readonly DependencyProperty CurrentThemeDictionaryProperty;

		public static string CurrentTheme;

		static ThemeSelector()
		{
			themes = new List<string>
			{
				Strings.BlueTheme,
				Strings.LightTheme
			};
			// Uri-typed attached property with a null default, so only assigning a URI triggers
			// the callback that applies the theme.
			CurrentThemeDictionaryProperty = DependencyProperty.RegisterAttached(Strings.CurrentThemeAttachedPropertyName, typeof(Uri), typeof(ThemeSelector), new UIPropertyMetadata(null, new PropertyChangedCallback(ThemeSelector.OnCurrentThemeDictionaryChanged)));
		}

		private static EventHandler themeChanged;

		public static event EventHandler ThemeChanged
		{
			add
			{
				EventHandler eventHandler = ThemeSelector.themeChanged;
				EventHandler eventHandler2;
				do
				{
					// Lock-free subscribe: CompareExchange stores the combined delegate only if
					// the field still holds this snapshot, otherwise the loop retries with the
					// newer value so concurrent subscriptions are not lost.
					eventHandler2 = eventHandler;
					EventHandler value2 = (EventHandler)Delegate.Combine(eventHandler2, value);
					eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref ThemeSelector.themeChanged, value2, eventHandler2);
				}
				while (eventHandler != eventHandler2);
			}
			remove
			{
				EventHandler eventHandler = ThemeSelector.themeChanged;
				EventHandler eventHandler2;
				do
				{
					eventHandler2 = eventHandler;
					EventHandler value2 = (EventHandler)Delegate.Remove(eventHandler2, value);
					eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref ThemeSelector.themeChanged, value2, eventHandler2);
				}
				while (eventHandler != eventHandler2);
			}
		}

		public static Uri GetCurrentThemeDictionary(DependencyObject obj)
		{
			return (Uri)obj.GetValue(ThemeSelector.CurrentThemeDictionaryProperty);
		}

		public static void SetCurrentThemeDictionary(DependencyObject obj, Uri value)
		{
			obj.SetValue(ThemeSelector.CurrentThemeDictionaryProperty, value);
		}

		private static void OnCurrentThemeDictionaryChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
		{
			if (obj is FrameworkElement)
			{
				FrameworkElement element = obj as FrameworkElement;
				Uri uri = ThemeSelector.GetCurrentThemeDictionary(obj);
				ThemeSelector.ApplyTheme(element, uri);
			}
		}

		private static void ApplyTheme(FrameworkElement element, Uri uri)
		{
			// A null URI, such as when the property is cleared, leaves the current theme in place.
			if (element == null || uri == null)
			{
				return;
			}
			// Compared by string, so setting the same URI on a second element reloads nothing and
			// raises no event.
			if (ThemeSelector.CurrentTheme != uri.ToString())
			{
				ResourceDictionary resourceDictionary = Application.LoadComponent(uri) as ResourceDictionary;
				// Clearing removes every merged dictionary, not only the previous theme's.
				Application.Current.Resources.MergedDictionaries.Clear();
				Application.Current.Resources.MergedDictionaries.Add(resourceDictionary);
				ThemeSelector.CurrentTheme = uri.ToString();
				ThemeSelector.OnThemeChanged(EventArgs.Empty);
			}
		}

		protected static void OnThemeChanged(EventArgs e)
		{
			// The local copy keeps a handler removed after the null check from being invoked
			// through a null field.
			EventHandler themeChanged = ThemeSelector.themeChanged;
			if (themeChanged == null)
			{
				return;
			}
			themeChanged(null, e);
		}
	}
}
