// Stand-in for WPF's FrameworkElement, Window, ThemeInfoAttribute, Controls.Control, ComboBox,
// TreeView, TreeViewItem, Border, Button and Markup.IStyleConnector (PresentationFramework); not
// the real thing. Only the types: 004's property-grid editors and source window (with 001's
// StyledWindow, its base) name them in their signatures and fields, and IndicatorManager loads
// every type of the indicators assembly under Mono; the toolkit stand-in's assembly carries
// ThemeInfo, read when indicator properties are listed. Nothing here draws; WPF screens do not
// run under Mono.
namespace System.Windows
{
    public class FrameworkElement
    {
    }

    public class Window : FrameworkElement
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

    public class TreeView : Control
    {
    }

    public class TreeViewItem : Control
    {
    }

    public class Border : FrameworkElement
    {
    }

    public class Button : Control
    {
    }
}

namespace System.Windows.Markup
{
    public interface IStyleConnector
    {
        void Connect(int connectionId, object target);
    }
}
