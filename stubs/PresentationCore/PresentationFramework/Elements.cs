// Stand-in for WPF's System.Windows.FrameworkElement, Controls.Control and Controls.ComboBox
// (PresentationFramework); not the real thing. Only the types: 004's property-grid editors name
// them in their signatures, and IndicatorManager loads every type of the indicators assembly
// under Mono. Nothing here draws; WPF screens do not run under Mono. ThemeInfoAttribute: the
// attribute the toolkit stand-in's assembly carries, read when indicator properties are listed.
namespace System.Windows
{
    public class FrameworkElement
    {
    }

    public enum ResourceDictionaryLocation
    {
        None,
        SourceAssembly,
        ExternalAssembly
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ThemeInfoAttribute : Attribute
    {
        public ThemeInfoAttribute(ResourceDictionaryLocation themeDictionaryLocation,
            ResourceDictionaryLocation genericDictionaryLocation)
        {
            ThemeDictionaryLocation = themeDictionaryLocation;
            GenericDictionaryLocation = genericDictionaryLocation;
        }

        public ResourceDictionaryLocation ThemeDictionaryLocation { get; }

        public ResourceDictionaryLocation GenericDictionaryLocation { get; }
    }
}

namespace System.Windows.Controls
{
    public class Control : FrameworkElement
    {
    }

    public class ComboBox : Control
    {
    }
}
