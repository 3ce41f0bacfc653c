// The helpers the compiled theme builders beside this file call: the XML namespace tables, the
// setter-value property, the Fluent themes the builders derive from, and the registration of what
// they build in the application. The build context is the installer's XamlIlContext.cs, compiled
// here too. All of it lives outside the CompiledAvaloniaXaml namespace, which the XAML compiler
// fills with its own types.
using Avalonia;
using Avalonia.Data;
using Avalonia.Data.Core;
using Avalonia.Markup.Xaml.XamlIl.Runtime;
using Avalonia.Styling;

namespace Quamerio.Miretro.Ui.Themes
{
    /// <summary>
    /// Adds the dictionaries XamlIlPopulate fills and the styles CompiledStyles builds to an application; App
    /// calls it after loading its own XAML, so these keys join the ones App.axaml declares.
    /// </summary>
    public static class AppStyles
    {
        public static void Register(Application app)
        {
            var merged = app.Resources.MergedDictionaries;
            merged.Add(XamlIlPopulate.PopulateButtonsFactory(null!));
            merged.Add(XamlIlPopulate.PopulateTextBoxFactory(null!));
            merged.Add(XamlIlPopulate.PopulateCheckBoxFactory(null!));
            merged.Add(XamlIlPopulate.PopulateToolbarButtonFactory(null!));
            merged.Add(XamlIlPopulate.PopulateScrollBarResourcesFactory(null!));
            merged.Add(XamlIlPopulate.PopulateMessagesAreaScrollViewerFactory(null!));
            app.Styles.Add(CompiledStyles.PopulateScrollViewerStylesFactory(null!));
            app.Styles.Add(CompiledStyles.PopulateComboBoxFactory(null!));
        }
    }

    /// <summary>
    /// The XML namespace table of a compiled file. Nothing built here resolves an XML name at run
    /// time, so the table is empty.
    /// </summary>
    internal class XamlNamespaceInfo : IAvaloniaXamlIlXmlNamespaceInfoProvider
    {
        public IReadOnlyDictionary<string, IReadOnlyList<AvaloniaXamlIlXmlNamespaceInfo>> XmlNamespaces { get; } =
            new Dictionary<string, IReadOnlyList<AvaloniaXamlIlXmlNamespaceInfo>>();
    }

    internal static class XamlIlHelpers
    {
        /// <summary>
        /// The Setter.Value property, the target a markup extension in a setter's value sees.
        /// </summary>
        public static IPropertyInfo SetterValueProperty() =>
            new ClrPropertyInfo("Value", o => ((Setter)o).Value, (o, v) => ((Setter)o).Value = v, typeof(object));

        /// <summary>
        /// The Fluent theme's own control theme under a key. It is looked up in the application's
        /// styles only, past its resources, which hold the themes built here under the same keys.
        /// </summary>
        public static ControlTheme FluentTheme(object key) =>
            Application.Current!.Styles.TryGetResource(key, null, out var theme) && theme is ControlTheme controlTheme
                ? controlTheme
                : throw new KeyNotFoundException($"Fluent theme '{key}' not found.");

        /// <summary>
        /// Binds a template part's property to a property of the templated control.
        /// </summary>
        public static void TemplateBind(AvaloniaObject target, AvaloniaProperty property, AvaloniaProperty source) =>
            target.Bind(property, new TemplateBinding(source));
    }

    public partial class XamlIlPopulate
    {
        internal sealed class ToolbarButtonNamespaceInfo : XamlNamespaceInfo
        {
            public static readonly ToolbarButtonNamespaceInfo Singleton = new();
        }

        internal sealed class ScrollBarResourcesNamespaceInfo : XamlNamespaceInfo
        {
            public static readonly ScrollBarResourcesNamespaceInfo Singleton = new();
        }

        internal sealed class ButtonsNamespaceInfo : XamlNamespaceInfo
        {
            public static readonly ButtonsNamespaceInfo Singleton = new();
        }

        internal sealed class TextBoxNamespaceInfo : XamlNamespaceInfo
        {
            public static readonly TextBoxNamespaceInfo Singleton = new();
        }

        internal sealed class CheckBoxNamespaceInfo : XamlNamespaceInfo
        {
            public static readonly CheckBoxNamespaceInfo Singleton = new();
        }

        internal partial class XmlNamespaceInfo1 : XamlNamespaceInfo { }
        internal partial class XmlNamespaceInfo2 : XamlNamespaceInfo { }
        internal partial class XmlNamespaceInfo3 : XamlNamespaceInfo { }
        internal partial class XmlNamespaceInfo4 : XamlNamespaceInfo { }
        internal partial class XmlNamespaceInfo5 : XamlNamespaceInfo { }
        internal partial class XmlNamespaceInfo6 : XamlNamespaceInfo { }
        internal partial class XmlNamespaceInfo7 : XamlNamespaceInfo { }
        internal partial class MessagesAreaScrollViewerNamespaceInfo : XamlNamespaceInfo { }
    }

    public partial class CompiledStyles
    {
        /// <summary>The namespace table of ScrollViewerStyles.axaml.</summary>
        internal sealed class ScrollViewerStylesNamespaceInfo : XamlNamespaceInfo
        {
            public static readonly ScrollViewerStylesNamespaceInfo Singleton = new();
        }

        /// <summary>The namespace table of ComboBox.axaml.</summary>
        internal sealed class ComboBoxNamespaceInfo : XamlNamespaceInfo
        {
            public static readonly ComboBoxNamespaceInfo Singleton = new();
        }
    }
}
