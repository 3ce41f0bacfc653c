/*
 * Builds two Avalonia style sets in code: one gives every ScrollViewer slim, rounded scroll bars
 * that fade in while the pointer is over the viewer, and one gives ComboBoxes carrying the Light
 * class a fixed look with states for hover, press, open drop-down and item selection. Each
 * Populate method creates a XAML runtime context for its own avares resource URI and walks a
 * parent stack through it, pushing each object before its children or markup extensions are
 * resolved and popping it afterwards. Each Factory method wraps its Populate method so callers
 * receive a new Styles collection.
 */
using System;
using System.ComponentModel;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Markup.Xaml.XamlIl.Runtime;
using Avalonia.Media.Immutable;
using Avalonia.Styling;

namespace Quamerio.Miretro.Ui.Themes
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public partial class CompiledStyles
    {
        /// <summary>
        /// The context's parent stack must be balanced: four pushes here (styles,
        /// scrollViewerStyle, scrollBarStyle, opacitySetter) are matched by four pops, so markup
        /// extensions always see the correct enclosing objects.
        /// </summary>
        public static unsafe void PopulateScrollViewerStyles(IServiceProvider serviceProvider, Styles styles)
        {
            // The context carries the service provider, the namespace info and the resource URI,
            // which markup extensions and deferred builders can read through it later.
            var context = new XamlIlContext.Context<Styles>(serviceProvider, new object[] { ScrollViewerStylesNamespaceInfo.Singleton }, "avares://mireTro/Ui/Styles/ScrollViewerStyles.axaml");
            context.RootObject = styles;
            context.IntermediateRoot = styles;
            context.PushParent(styles);

            var scrollViewerStyle = new Style();
            context.PushParent(scrollViewerStyle);
            scrollViewerStyle.Selector = Selectors.OfType(null, typeof(ScrollViewer));
            // These sizes live in the ScrollViewer style's own resources, so they are scoped to
            // controls that style matches and are not placed in the application's global
            // dictionary.
            scrollViewerStyle.Resources.Add("ScrollBarSize", 8d);
            scrollViewerStyle.Resources.Add("ScrollBarVerticalThumbWidth", 8d);
            scrollViewerStyle.Resources.Add("ScrollBarVerticalThumbMinHeight", 30d);
            scrollViewerStyle.Resources.Add("ScrollBarHorizontalThumbHeight", 8d);
            scrollViewerStyle.Resources.Add("ScrollBarHorizontalThumbMinWidth", 30d);
            ((ResourceDictionary)scrollViewerStyle.Resources).AddDeferred("VerticalSmallScrollThumbScaleTransform",
                XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((IntPtr)(delegate*<IServiceProvider, object>)&XamlClosure_13.Build_1, context));
            ((ResourceDictionary)scrollViewerStyle.Resources).AddDeferred("HorizontalSmallScrollThumbScaleTransform",
                XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((IntPtr)(delegate*<IServiceProvider, object>)&XamlClosure_13.Build_2, context));

            // Nesting(null) stands for the parent ScrollViewer selector, so this matches any Thumb
            // below a ScrollViewer and rounds its corners by 8 on every side.
            scrollViewerStyle.Children.Add(new Style
            {
                Selector = Selectors.OfType(Selectors.Descendant(Selectors.Nesting(null)), typeof(Thumb)),
                Setters = { new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(8, 8, 8, 8)) }
            });
            // Hiding RepeatButtons and TrackRect leaves only the thumb of each scroll bar visible.
            scrollViewerStyle.Children.Add(new Style
            {
                Selector = Selectors.OfType(Selectors.Descendant(Selectors.Nesting(null)), typeof(RepeatButton)),
                Setters = { new Setter(Visual.IsVisibleProperty, false) }
            });
            scrollViewerStyle.Children.Add(new Style
            {
                Selector = Selectors.Name(Selectors.OfType(Selectors.Descendant(Selectors.Nesting(null)), typeof(Rectangle)), "TrackRect"),
                Setters = { new Setter(Visual.IsVisibleProperty, false) }
            });
            // Only a Grid named Root below a ScrollViewer gets the 8-unit margin on every side;
            // Grids with other names are not matched.
            scrollViewerStyle.Children.Add(new Style
            {
                Selector = Selectors.Name(Selectors.OfType(Selectors.Descendant(Selectors.Nesting(null)), typeof(Grid)), "Root"),
                Setters = { new Setter(Layoutable.MarginProperty, new Thickness(8, 8, 8, 8)) }
            });

            // Pushed before its setters are built so the opacity binding below resolves with this
            // style as its enclosing parent.
            var scrollBarStyle = new Style();
            context.PushParent(scrollBarStyle);
            scrollBarStyle.Selector = Selectors.OfType(Selectors.Descendant(Selectors.Nesting(null)), typeof(ScrollBar));

            var opacitySetter = new Setter();
            context.PushParent(opacitySetter);
            opacitySetter.Property = Visual.OpacityProperty;
            // The path looks for the nearest ScrollViewer ancestor (level 0) and reads its
            // IsPointerOver property, so scroll bar opacity follows whether the pointer is over
            // that viewer.
            var pointerOverBinding = new CompiledBindingExtension(new CompiledBindingPathBuilder(1)
                .Ancestor(typeof(ScrollViewer), 0)
                .Property(InputElement.IsPointerOverProperty, PropertyInfoAccessorFactory.CreateAvaloniaPropertyAccessor)
                .Build());
            // Telling the context that the target is Setter.Value lets the binding extension
            // produce a value for a setter rather than a direct property assignment; clearing it
            // afterwards keeps later extensions from seeing a stale target.
            context.ProvideTargetProperty = XamlIlHelpers.SetterValueProperty();
            opacitySetter.Value = pointerOverBinding.ProvideValue(context);
            context.ProvideTargetProperty = null;
            context.PopParent();
            scrollBarStyle.Setters.Add(opacitySetter);

            // Opacity changes driven by the binding are animated instead of jumping.
            scrollBarStyle.Setters.Add(new Setter(Animatable.TransitionsProperty, new Transitions
            {
                new DoubleTransition
                {
                    // 1,000,000 ticks at 100 nanoseconds each gives a 0.1-second fade.
                    Property = Visual.OpacityProperty,
                    Duration = TimeSpan.FromTicks(1000000L)
                }
            }));
            // Pops scrollBarStyle; the style is attached to the ScrollViewer style only after all
            // its setters exist.
            context.PopParent();
            scrollViewerStyle.Children.Add(scrollBarStyle);

            context.PopParent();
            styles.Add(scrollViewerStyle);
            context.PopParent();
        }

        /// <summary>
        /// Each call returns a separate Styles instance, so no state is shared between callers.
        /// </summary>
        public static Styles PopulateScrollViewerStylesFactory(IServiceProvider serviceProvider)
        {
            Styles rv = new Styles();
            PopulateScrollViewerStyles(serviceProvider, rv);
            return rv;
        }

        /// <summary>
        /// Five pushes (styles, comboBoxStyle, fontSizeSetter, templateSetter, template) are
        /// matched by five pops, in reverse order.
        /// </summary>
        public static unsafe void PopulateComboBox(IServiceProvider serviceProvider, Styles styles)
        {
            var context = new XamlIlContext.Context<Styles>(serviceProvider, new object[] { ComboBoxNamespaceInfo.Singleton }, "avares://mireTro/Ui/Styles/ComboBox.axaml");
            context.RootObject = styles;
            context.IntermediateRoot = styles;
            context.PushParent(styles);

            var comboBoxStyle = new Style();
            context.PushParent(comboBoxStyle);
            // Only ComboBoxes that carry the Light class are matched; ComboBoxes without that
            // class keep whatever other styles give them.
            comboBoxStyle.Selector = Selectors.Class(Selectors.OfType(null, typeof(ComboBox)), "Light");
            comboBoxStyle.Setters.Add(new Setter(ComboBox.MaxDropDownHeightProperty, 140d));
            comboBoxStyle.Setters.Add(new Setter(TemplatedControl.ForegroundProperty, new ImmutableSolidColorBrush(4278190080u)));
            comboBoxStyle.Setters.Add(new Setter(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(uint.MaxValue)));
            comboBoxStyle.Setters.Add(new Setter(TemplatedControl.BorderBrushProperty, new ImmutableSolidColorBrush(4290428868u)));
            comboBoxStyle.Setters.Add(new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(1, 1, 1, 1)));
            comboBoxStyle.Setters.Add(new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(0, 0, 0, 0)));
            // Horizontal scrolling of the drop-down list is disabled, while the vertical bar
            // appears only when the items exceed the 140-unit maximum height.
            comboBoxStyle.Setters.Add(new Setter(ScrollViewer.HorizontalScrollBarVisibilityProperty, ScrollBarVisibility.Disabled));
            comboBoxStyle.Setters.Add(new Setter(ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Auto));
            comboBoxStyle.Setters.Add(new Setter(ComboBox.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch));
            comboBoxStyle.Setters.Add(new Setter(ComboBox.VerticalContentAlignmentProperty, VerticalAlignment.Center));

            var fontSizeSetter = new Setter();
            context.PushParent(fontSizeSetter);
            fontSizeSetter.Property = TemplatedControl.FontSizeProperty;
            // A dynamic resource is resolved at run time from the resource tree and follows later
            // changes to that key, unlike the fixed values above.
            var fontSizeResource = new DynamicResourceExtension("ControlContentThemeFontSize");
            context.ProvideTargetProperty = XamlIlHelpers.SetterValueProperty();
            fontSizeSetter.Value = fontSizeResource.ProvideValue(context);
            context.ProvideTargetProperty = null;
            context.PopParent();
            comboBoxStyle.Setters.Add(fontSizeSetter);

            comboBoxStyle.Setters.Add(new Setter(ComboBox.PlaceholderForegroundProperty, new ImmutableSolidColorBrush(4290822336u)));

            var templateSetter = new Setter();
            context.PushParent(templateSetter);
            templateSetter.Property = TemplatedControl.TemplateProperty;
            var template = new ControlTemplate();
            context.PushParent(template);
            // The template content is a builder rather than a built tree; the controls are created
            // from it later through the captured context.
            template.Content = XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<Control>((IntPtr)(delegate*<IServiceProvider, object>)&XamlClosure_11.Build_1, context);
            context.PopParent();
            templateSetter.Value = template;
            context.PopParent();
            comboBoxStyle.Setters.Add(templateSetter);

            // While hovered, the template's Background border is bound back to the ComboBox's own
            // Background and BorderBrush, so the hover state shows the same colours as the normal
            // state.
            comboBoxStyle.Children.Add(new Style
            {
                Selector = Selectors.Name(Selectors.OfType(Selectors.Template(Selectors.Class(Selectors.Nesting(null), ":pointerover")), typeof(Border)), "Background"),
                Setters =
                {
                    new Setter(Border.BackgroundProperty, new TemplateBinding(TemplatedControl.BackgroundProperty).ProvideValue()),
                    new Setter(Border.BorderBrushProperty, new TemplateBinding(TemplatedControl.BorderBrushProperty).ProvideValue())
                }
            });
            // The same applies while pressed, so pressing does not change the border's colours
            // either.
            comboBoxStyle.Children.Add(new Style
            {
                Selector = Selectors.Name(Selectors.OfType(Selectors.Template(Selectors.Class(Selectors.Nesting(null), ":pressed")), typeof(Border)), "Background"),
                Setters =
                {
                    new Setter(Border.BackgroundProperty, new TemplateBinding(TemplatedControl.BackgroundProperty).ProvideValue()),
                    new Setter(Border.BorderBrushProperty, new TemplateBinding(TemplatedControl.BorderBrushProperty).ProvideValue())
                }
            });
            // Only while the drop-down is open does the nested style replace the Background
            // border's brush with a fixed colour.
            comboBoxStyle.Children.Add(new Style
            {
                Selector = Selectors.Class(Selectors.Nesting(null), ":dropdownopen"),
                Children =
                {
                    new Style
                    {
                        Selector = Selectors.Name(Selectors.OfType(Selectors.Template(Selectors.Nesting(null)), typeof(Border)), "Background"),
                        Setters = { new Setter(Border.BackgroundProperty, new ImmutableSolidColorBrush(16777215u)) }
                    }
                }
            });
            // The selection display stays fully opaque, and an empty Transitions collection means
            // opacity changes on it are not animated.
            comboBoxStyle.Children.Add(new Style
            {
                Selector = Selectors.Name(Selectors.OfType(Selectors.Template(Selectors.Nesting(null)), typeof(ContentControl)), "SelectionDisplay"),
                Setters =
                {
                    new Setter(Visual.OpacityProperty, 1d),
                    new Setter(Animatable.TransitionsProperty, new Transitions())
                }
            });

            // Items inside a matched ComboBox get a fixed foreground, font size 14 and padding of
            // 5 on the left and right and 3 on the top and bottom.
            var itemStyle = new Style
            {
                Selector = Selectors.OfType(Selectors.Descendant(Selectors.Nesting(null)), typeof(ComboBoxItem)),
                Setters =
                {
                    new Setter(TemplatedControl.ForegroundProperty, new ImmutableSolidColorBrush(4278190080u)),
                    new Setter(TemplatedControl.FontSizeProperty, 14d),
                    new Setter(TemplatedControl.PaddingProperty, new Thickness(5, 3, 5, 3))
                }
            };
            // Each item-state style targets the ContentPresenter inside the item's template and
            // keeps its foreground tied to the item's own Foreground, so only the background
            // changes between states.
            itemStyle.Children.Add(new Style
            {
                Selector = Selectors.OfType(Selectors.Template(Selectors.Class(Selectors.Nesting(null), ":pointerover")), typeof(ContentPresenter)),
                Setters =
                {
                    new Setter(ContentPresenter.BackgroundProperty, new ImmutableSolidColorBrush(4278281389u)),
                    new Setter(ContentPresenter.ForegroundProperty, new TemplateBinding(TemplatedControl.ForegroundProperty).ProvideValue())
                }
            });
            itemStyle.Children.Add(new Style
            {
                Selector = Selectors.OfType(Selectors.Template(Selectors.Class(Selectors.Nesting(null), ":pressed")), typeof(ContentPresenter)),
                Setters =
                {
                    new Setter(ContentPresenter.BackgroundProperty, new ImmutableSolidColorBrush(4278281389u)),
                    new Setter(ContentPresenter.ForegroundProperty, new TemplateBinding(TemplatedControl.ForegroundProperty).ProvideValue())
                }
            });
            itemStyle.Children.Add(new Style
            {
                Selector = Selectors.OfType(Selectors.Template(Selectors.Class(Selectors.Nesting(null), ":selected")), typeof(ContentPresenter)),
                Setters =
                {
                    new Setter(ContentPresenter.BackgroundProperty, new ImmutableSolidColorBrush(4292274421u)),
                    new Setter(ContentPresenter.ForegroundProperty, new TemplateBinding(TemplatedControl.ForegroundProperty).ProvideValue())
                }
            });
            // Chaining two Class selectors requires both :selected and :pointerover at once; this
            // is more specific than the single-state styles, so a selected item that is also
            // hovered uses this brush.
            itemStyle.Children.Add(new Style
            {
                Selector = Selectors.OfType(Selectors.Template(Selectors.Class(Selectors.Class(Selectors.Nesting(null), ":selected"), ":pointerover")), typeof(ContentPresenter)),
                Setters =
                {
                    new Setter(ContentPresenter.BackgroundProperty, new ImmutableSolidColorBrush(4289647854u)),
                    new Setter(ContentPresenter.ForegroundProperty, new TemplateBinding(TemplatedControl.ForegroundProperty).ProvideValue())
                }
            });
            // A selected item that is also pressed uses the same brush as the plain hover and
            // press states.
            itemStyle.Children.Add(new Style
            {
                Selector = Selectors.OfType(Selectors.Template(Selectors.Class(Selectors.Class(Selectors.Nesting(null), ":selected"), ":pressed")), typeof(ContentPresenter)),
                Setters =
                {
                    new Setter(ContentPresenter.BackgroundProperty, new ImmutableSolidColorBrush(4278281389u)),
                    new Setter(ContentPresenter.ForegroundProperty, new TemplateBinding(TemplatedControl.ForegroundProperty).ProvideValue())
                }
            });
            comboBoxStyle.Children.Add(itemStyle);

            // Pops comboBoxStyle, then the final pop removes styles, which leaves the parent stack
            // empty again.
            context.PopParent();
            styles.Add(comboBoxStyle);
            context.PopParent();
        }

        /// <summary>
        /// Like the ScrollViewer factory, each call builds a fresh collection through
        /// PopulateComboBox.
        /// </summary>
        public static Styles PopulateComboBoxFactory(IServiceProvider serviceProvider)
        {
            Styles rv = new Styles();
            PopulateComboBox(serviceProvider, rv);
            return rv;
        }
    }
}
