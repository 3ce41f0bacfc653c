// The helpers the compiled theme builders beside this file call: the XML namespace tables, the
// dynamic setter, the builders that no file held, and the registration of the themes under the
// keys the views use; the build context is in XamlIlContext.cs. They live outside the
// CompiledAvaloniaXaml namespace, which the XAML compiler fills with its own types.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.XamlIl.Runtime;
using Avalonia.Media;

namespace mireTro.Installer.Ui.Themes
{
    /// <summary>
    /// Sets values whose type is known only at run time: a binding is bound, anything else set.
    /// </summary>
    internal static class XamlDynamicSetters
    {
        public static void SetValue(ContentPresenter target, BindingPriority priority, object? value)
        {
            // The priority argument applies only to plain values; a binding is bound without it.
            if (value is BindingBase binding)
                target.Bind(ContentPresenter.ContentProperty, binding);
            else
                target.SetValue(ContentPresenter.ContentProperty, value, priority);
        }
    }

    public partial class CompiledThemes
    {
        /// <summary>
        /// Adds the compiled themes under the keys the views use.
        /// </summary>
        internal static void AddThemes(IResourceDictionary resources)
        {
            // Indexer assignment replaces an entry already stored under the same key, where Add
            // would throw.
            resources["Blue"] = XamlClosure_3.Build_4(null!);
            // Each theme is built once here and the same instance is shared by every view that
            // looks the key up.
            resources["CheckBox"] = CheckBoxThemeBuilder.BuildTheme();
            resources["DarkTextBox"] = XamlClosure_5.Build_1(null!);
        }

        internal partial class XamlXmlNamespaceInfoProvider
        {
            /// <summary>
            /// Maps the Avalonia XML namespace to the CLR namespaces its element names can come
            /// from; all three live in the Avalonia.Controls assembly.
            /// </summary>
            public IReadOnlyDictionary<string, IReadOnlyList<AvaloniaXamlIlXmlNamespaceInfo>> XmlNamespaces { get; } =
                new Dictionary<string, IReadOnlyList<AvaloniaXamlIlXmlNamespaceInfo>>
                {
                    ["https://github.com/avaloniaui"] =
                    [
                        new() { ClrNamespace = "Avalonia.Controls", ClrAssemblyName = "Avalonia.Controls" },
                        new() { ClrNamespace = "Avalonia.Controls.Presenters", ClrAssemblyName = "Avalonia.Controls" },
                        new() { ClrNamespace = "Avalonia.Controls.Shapes", ClrAssemblyName = "Avalonia.Controls" },
                    ],
                };
        }

        /// <summary>The namespace table of CheckBox.axaml.</summary>
        internal sealed class CheckBoxNamespaceInfo : XamlXmlNamespaceInfoProvider
        {
            /// <summary>
            /// Hides the base Singleton, so code reaching the table through this type gets an
            /// instance of this type.
            /// </summary>
            public new static readonly CheckBoxNamespaceInfo Singleton = new();
        }

        /// <summary>The namespace table of TextBox.axaml.</summary>
        internal sealed class TextBoxNamespaceInfo : XamlXmlNamespaceInfoProvider
        {
            public new static readonly TextBoxNamespaceInfo Singleton = new();
        }

        internal partial class XamlClosure_4
        {
        }

        private partial class XamlClosure_3
        {
            /// <summary>
            /// Template of the "Dark" button: the presenter alone paints fill, border and content,
            /// so the theme's presenter styles reach it directly.
            /// </summary>
            public static object Build_9(IServiceProvider serviceProvider)
            {
                // The service provider is unused, and this presenter is not registered in any name
                // scope.
                var presenter = new ContentPresenter { Name = "PART_ContentPresenter" };
                // Each TemplateBinding follows the templated button's property, so values set on
                // the button or by its styles reach the presenter.
                presenter.Bind(ContentPresenter.BackgroundProperty, new TemplateBinding(TemplatedControl.BackgroundProperty));
                presenter.Bind(ContentPresenter.BorderBrushProperty, new TemplateBinding(TemplatedControl.BorderBrushProperty));
                presenter.Bind(ContentPresenter.BorderThicknessProperty, new TemplateBinding(TemplatedControl.BorderThicknessProperty));
                presenter.Bind(ContentPresenter.CornerRadiusProperty, new TemplateBinding(TemplatedControl.CornerRadiusProperty));
                presenter.Bind(ContentPresenter.PaddingProperty, new TemplateBinding(TemplatedControl.PaddingProperty));
                presenter.Bind(ContentPresenter.ContentProperty, new TemplateBinding(ContentControl.ContentProperty));
                presenter.Bind(ContentPresenter.ContentTemplateProperty, new TemplateBinding(ContentControl.ContentTemplateProperty));
                return presenter;
            }
        }

        private partial class XamlClosure_5
        {
            /// <summary>
            /// Template of the "DarkTextBox" theme: PART_BorderElement, which the theme's state
            /// styles paint, around the scroll viewer, the watermark and the text presenter.
            /// </summary>
            public static object Build_3(IServiceProvider param)
            {
                // Every named part is registered in this scope, because the TextBox looks its
                // parts up by name when the template is applied; an unregistered part is not found
                // there.
                var context = CreateContext(param);
                var scope = context.AvaloniaNameScope;

                var border = new Border { Name = "PART_BorderElement" };
                scope.Register(border.Name, border);
                border.Bind(Border.BackgroundProperty, new TemplateBinding(TemplatedControl.BackgroundProperty));
                border.Bind(Border.BorderBrushProperty, new TemplateBinding(TemplatedControl.BorderBrushProperty));
                border.Bind(Border.BorderThicknessProperty, new TemplateBinding(TemplatedControl.BorderThicknessProperty));
                border.Bind(Border.CornerRadiusProperty, new TemplateBinding(TemplatedControl.CornerRadiusProperty));

                var scrollViewer = new ScrollViewer { Name = "PART_ScrollViewer" };
                scope.Register(scrollViewer.Name, scrollViewer);
                // These read the ScrollViewer attached properties set on the TextBox itself.
                scrollViewer.Bind(ScrollViewer.HorizontalScrollBarVisibilityProperty, new TemplateBinding(ScrollViewer.HorizontalScrollBarVisibilityProperty));
                scrollViewer.Bind(ScrollViewer.VerticalScrollBarVisibilityProperty, new TemplateBinding(ScrollViewer.VerticalScrollBarVisibilityProperty));
                scrollViewer.Bind(ScrollViewer.IsScrollChainingEnabledProperty, new TemplateBinding(ScrollViewer.IsScrollChainingEnabledProperty));
                border.Child = scrollViewer;

                var panel = new Panel();
                // The padding is applied inside the scroll viewer, so it scrolls together with the
                // text.
                panel.Bind(Layoutable.MarginProperty, new TemplateBinding(TemplatedControl.PaddingProperty));
                scrollViewer.Content = panel;

                var watermark = new TextBlock { Name = "PART_Watermark", Opacity = 0.5 };
                scope.Register(watermark.Name, watermark);
                watermark.Bind(TextBlock.TextProperty, new TemplateBinding(TextBox.PlaceholderTextProperty));
                // The watermark shows only while Text is null or empty.
                watermark.Bind(Visual.IsVisibleProperty, new TemplateBinding(TextBox.TextProperty) { Converter = Avalonia.Data.Converters.StringConverters.IsNullOrEmpty });
                panel.Children.Add(watermark);

                // Added after the watermark, so the panel draws the text above it.
                var presenter = new TextPresenter { Name = "PART_TextPresenter" };
                scope.Register(presenter.Name, presenter);
                // TwoWay keeps TextBox.Text in step with edits made through the presenter.
                presenter.Bind(TextPresenter.TextProperty, new TemplateBinding(TextBox.TextProperty) { Mode = BindingMode.TwoWay });
                presenter.Bind(TextPresenter.CaretIndexProperty, new TemplateBinding(TextBox.CaretIndexProperty));
                presenter.Bind(TextPresenter.SelectionStartProperty, new TemplateBinding(TextBox.SelectionStartProperty));
                presenter.Bind(TextPresenter.SelectionEndProperty, new TemplateBinding(TextBox.SelectionEndProperty));
                presenter.Bind(TextPresenter.TextAlignmentProperty, new TemplateBinding(TextBox.TextAlignmentProperty));
                presenter.Bind(TextPresenter.TextWrappingProperty, new TemplateBinding(TextBox.TextWrappingProperty));
                presenter.Bind(TextPresenter.PasswordCharProperty, new TemplateBinding(TextBox.PasswordCharProperty));
                presenter.Bind(TextPresenter.RevealPasswordProperty, new TemplateBinding(TextBox.RevealPasswordProperty));
                presenter.Bind(TextPresenter.SelectionBrushProperty, new TemplateBinding(TextBox.SelectionBrushProperty));
                presenter.Bind(TextPresenter.SelectionForegroundBrushProperty, new TemplateBinding(TextBox.SelectionForegroundBrushProperty));
                presenter.Bind(TextPresenter.CaretBrushProperty, new TemplateBinding(TextBox.CaretBrushProperty));
                // The presenter takes its alignment from the TextBox content alignment, not from
                // its own.
                presenter.Bind(Layoutable.HorizontalAlignmentProperty, new TemplateBinding(ContentControl.HorizontalContentAlignmentProperty));
                presenter.Bind(Layoutable.VerticalAlignmentProperty, new TemplateBinding(ContentControl.VerticalContentAlignmentProperty));
                panel.Children.Add(presenter);

                return border;
            }
        }
    }

    public partial class CheckBoxThemeBuilder
    {
        /// <summary>
        /// The service provider passed in is null, as it is for the other themes in AddThemes.
        /// </summary>
        internal static object BuildTheme() => ThemeBuildClosure.BuildCheckBoxTheme(null!);

        /// <summary>
        /// The "CheckBox" theme's context, focus border and template are the ones CheckBox.axaml
        /// compiled into CompiledThemes.
        /// </summary>
        private partial class ThemeBuildClosure
        {
            /// <summary>
            /// These only forward to XamlClosure_4; the service provider passes through unchanged.
            /// </summary>
            private static XamlIlContext.Context<ResourceDictionary> CreateContext(IServiceProvider sp) => CompiledThemes.XamlClosure_4.CreateContext(sp);
            private static object Build_2(IServiceProvider sp) => CompiledThemes.XamlClosure_4.Build_2(sp);
            private static object Build_3(IServiceProvider sp) => CompiledThemes.XamlClosure_4.Build_3(sp);
        }
    }
}
