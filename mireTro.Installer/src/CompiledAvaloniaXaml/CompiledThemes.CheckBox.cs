/*
 * Builds the checkbox look loaded from the CheckBox.axaml resource as two object trees: a
 * standalone bordered element and a full control template. CreateContext gives each build call its
 * own context, which carries the service provider, the namespace info singleton and the resource
 * URI. Build_2 and Build_3 each start with CreateContext, create their root, set its properties
 * between BeginInit and EndInit, and return the root as object. Build_3 pushes each nested element
 * onto the context's parent stack before configuring it and pops it afterwards, so markup
 * extensions resolve against the right ancestors. Build_3 also registers the named parts in the
 * context's name scope.
 */
#pragma warning disable 1591

#pragma warning disable 618
#pragma warning disable 219
#pragma warning disable 169
namespace mireTro.Installer.Ui.Themes
{
    public partial class CompiledThemes
    {
        partial class XamlClosure_4
        {
            /// <summary>
            /// Creates the context that the build methods share for one call; when p is null or
            /// supplies no root object, the context is returned without a RootObject.
            /// </summary>
            public static global::XamlIlContext.Context<global::Avalonia.Controls.ResourceDictionary> CreateContext (global::System.IServiceProvider p)
            {
                // The context keeps the namespace info singleton in its parents array and records
                // the source resource URI for later lookups.
                var __parentContext = new global::XamlIlContext.Context<global::Avalonia.Controls.ResourceDictionary>(p, 
                new object[]{(object)(global::mireTro.Installer.Ui.Themes.CompiledThemes.CheckBoxNamespaceInfo.Singleton)}
                , @"avares://mireTro-Installer/Ui/Styles/CheckBox.axaml");
                if(p != null) {
                    // The as-cast yields null when no IRootObjectProvider is registered, and the
                    // ?. check that follows handles that case.
                    var provider = p.GetService(typeof(global::Avalonia.Markup.Xaml.IRootObjectProvider)) as global::Avalonia.Markup.Xaml.IRootObjectProvider;
                    if(provider?.RootObject != null) {
                        // The root object is cast directly to ResourceDictionary, so a root of any
                        // other type throws InvalidCastException rather than being skipped.
                        var target___real = ((global::Avalonia.Controls.ResourceDictionary)provider.RootObject);
                        __parentContext.RootObject = target___real;
                    }
                }
                return __parentContext;
            }
            /// <summary>
            /// Each call returns a new Border with a fixed immutable border brush, a 2-pixel border
            /// on every side and corner radius 3; the context here only holds the intermediate
            /// root.
            /// </summary>
            public static global::System.Object Build_2(global::System.IServiceProvider param___)
            {
            var __parentContext = CreateContext(param___);
            // The new root is stored on the context as IntermediateRoot before initialization
            // begins, so the context refers to the object under construction.
            var __intRoot = __parentContext.IntermediateRoot = new global::Avalonia.Controls.Border();
            ((global::System.ComponentModel.ISupportInitialize)(__intRoot)).BeginInit();
                ((global::Avalonia.Controls.Border)__intRoot).BorderBrush = (global::Avalonia.Media.IBrush)new global::Avalonia.Media.Immutable.ImmutableSolidColorBrush(4294967295u);
                ((global::Avalonia.Controls.Border)__intRoot).BorderThickness = new global::Avalonia.Thickness(2, 2, 2, 2);
                ((global::Avalonia.Controls.Border)__intRoot).CornerRadius = new global::Avalonia.CornerRadius(3, 3, 3, 3);
                ((global::System.ComponentModel.ISupportInitialize)(__intRoot)).EndInit();
                return __intRoot;
            }
            /// <summary>
            /// Builds the checkbox template tree. The outer Grid has a 20-pixel column and a star
            /// column. PART_Border spans both columns as the background. An inner Grid in column 0
            /// stacks the box and the check glyph, and a ContentPresenter fills column 1.
            /// </summary>
            public static global::System.Object Build_3(global::System.IServiceProvider param___)
            {
            var __parentContext = CreateContext(param___);
            var __intRoot = __parentContext.IntermediateRoot = new global::Avalonia.Controls.Grid();
            ((global::System.ComponentModel.ISupportInitialize)(__intRoot)).BeginInit();
                var __gen_1 = (global::Avalonia.Controls.Grid)__intRoot;
                // This push of the outer grid is balanced by the last PopParent before the method
                // returns; every push in between is popped in reverse order.
                __parentContext.PushParent(__gen_1);
                var __gen_1__parentContext = __intRoot;
                var __gen_2 = __gen_1;
                __gen_1.Name = "RootGrid";
                var __name_obj___ = __gen_1;
            // Parts are registered by name in the context's name scope, so the templated control
            // can look them up, for example PART_Border.
            __parentContext.AvaloniaNameScope.Register("RootGrid",__name_obj___);
            var __gen_3 = __gen_2;
            var __gen_4 = new global::Avalonia.Controls.ColumnDefinitions();
            // The capacity matches the two column definitions added next.
            __gen_4 .Capacity = 2;
                        __gen_4 .Add(new global::Avalonia.Controls.ColumnDefinition(new global::Avalonia.Controls.GridLength(20, global::Avalonia.Controls.GridUnitType.Pixel)));
                        // The star column takes the width left after the fixed column, so a
                        // 200-pixel-wide grid gives 20 pixels to the box and 180 to the content.
                        __gen_4 .Add(new global::Avalonia.Controls.ColumnDefinition(new global::Avalonia.Controls.GridLength(1, global::Avalonia.Controls.GridUnitType.Star)));
            __gen_3.ColumnDefinitions = __gen_4;
            var __gen_5 = __gen_2.Children;
            var __gen_6 = new global::Avalonia.Controls.Border();
            var __gen_7 = __gen_6;
            ((global::System.ComponentModel.ISupportInitialize)(__gen_6)).BeginInit();
            // The child is attached to the grid's children before its own properties are set,
            // while it is still inside BeginInit.
            __gen_5.Add((global::Avalonia.Controls.Control)__gen_6);
            var __gen_8 = __gen_7;
            var __gen_9 = __gen_7;
            __gen_7.Name = "PART_Border";
            var __name_obj___1 = __gen_7;
            __parentContext.AvaloniaNameScope.Register("PART_Border",__name_obj___1);
            // Spanning both columns lets this border paint behind the box and the content.
            // Template priority means a local value set later on this element still takes
            // precedence.
            __gen_9.SetValue(global::Avalonia.Controls.Grid.ColumnSpanProperty, 2, global::Avalonia.Data.BindingPriority.Template);
            var __gen_10 = __gen_9;
                        // These template bindings forward the templated control's Background,
                        // BorderBrush, BorderThickness and CornerRadius, so changing them on the
                        // checkbox restyles this border.
                        __gen_10.Bind(global::Avalonia.Controls.Border.BackgroundProperty, new global::Avalonia.Data.TemplateBinding(global::Avalonia.Controls.Primitives.TemplatedControl.BackgroundProperty).ProvideValue());
            var __gen_11 = __gen_10;
                        __gen_11.Bind(global::Avalonia.Controls.Border.BorderBrushProperty, new global::Avalonia.Data.TemplateBinding(global::Avalonia.Controls.Primitives.TemplatedControl.BorderBrushProperty).ProvideValue());
            var __gen_12 = __gen_11;
                        __gen_12.Bind(global::Avalonia.Controls.Border.BorderThicknessProperty, new global::Avalonia.Data.TemplateBinding(global::Avalonia.Controls.Primitives.TemplatedControl.BorderThicknessProperty).ProvideValue());
                        __gen_12.Bind(global::Avalonia.Controls.Border.CornerRadiusProperty, new global::Avalonia.Data.TemplateBinding(global::Avalonia.Controls.Primitives.TemplatedControl.CornerRadiusProperty).ProvideValue());
                ((global::System.ComponentModel.ISupportInitialize)(__gen_6)).EndInit();
            var __gen_13 = __gen_2.Children;
            var __gen_14 = new global::Avalonia.Controls.Grid();
            var __gen_15 = __gen_14;
            ((global::System.ComponentModel.ISupportInitialize)(__gen_14)).BeginInit();
            __gen_13.Add((global::Avalonia.Controls.Control)__gen_14);
            var __gen_16 = __gen_15;
                var __gen_17 = __gen_15;
                // __gen_1 is reused for the inner grid so it can be pushed as the current parent.
                // The outer grid stays reachable through __gen_2 and __intRoot, which is why later
                // siblings are added through __gen_2.Children.
                __gen_1 = __gen_17;
                __parentContext.PushParent(__gen_1);
                var __gen_18 = __gen_1;
                __gen_18.SetValue(global::Avalonia.Controls.Grid.ColumnProperty, 0, global::Avalonia.Data.BindingPriority.Template);
                // Top alignment with a fixed height of 25 keeps the box on the first line when the
                // content wraps onto several lines (see TextWrapping below).
                __gen_18.SetValue(global::Avalonia.Layout.Layoutable.VerticalAlignmentProperty, global::Avalonia.Layout.VerticalAlignment.Top, global::Avalonia.Data.BindingPriority.Template);
                __gen_18.SetValue(global::Avalonia.Layout.Layoutable.HeightProperty, 25, global::Avalonia.Data.BindingPriority.Template);
                var __gen_19 = __gen_18.Children;
                var __gen_20 = new global::Avalonia.Controls.Border();
                var __gen_21 = __gen_20;
                ((global::System.ComponentModel.ISupportInitialize)(__gen_20)).BeginInit();
                __gen_19.Add((global::Avalonia.Controls.Control)__gen_20);
                var __gen_22 = __gen_21;
                var __gen_23 = __gen_21;
                    // The box border is pushed as parent because its dynamic resource extensions
                    // read the parent chain from the context.
                    __parentContext.PushParent(__gen_23);
                var __gen_24 = __gen_23;
                __gen_23.Name = "NormalRectangle";
                var __name_obj___2 = __gen_23;
                __parentContext.AvaloniaNameScope.Register("NormalRectangle",__name_obj___2);
                // The unchecked box outline uses a fixed brush at template priority, which
                // higher-priority values can override.
                __gen_24.SetValue(global::Avalonia.Controls.Border.BorderBrushProperty, (global::Avalonia.Media.IBrush)new global::Avalonia.Media.Immutable.ImmutableSolidColorBrush(4284769380u), global::Avalonia.Data.BindingPriority.Template);
                var __gen_25 = __gen_24;
                // ProvideTargetProperty tells the extension which property it feeds, and it is
                // reset to null right after so it does not carry over to the next extension.
                __parentContext.ProvideTargetProperty = global::Avalonia.Controls.Border.BackgroundProperty;
                // The background is looked up by resource key while the app runs rather than fixed
                // here, so it follows that resource if it changes.
                var __gen_25_binding = new global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension((object)"CheckBoxCheckBackgroundFillUnchecked").ProvideValue(__parentContext);
                __parentContext.ProvideTargetProperty = null;
                            __gen_25.Bind(global::Avalonia.Controls.Border.BackgroundProperty, __gen_25_binding);
                var __gen_26 = __gen_25;
                __parentContext.ProvideTargetProperty = global::Avalonia.Controls.Border.BorderThicknessProperty;
                var __gen_26_binding = new global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension((object)"CheckBoxBorderThemeThickness").ProvideValue(__parentContext);
                __parentContext.ProvideTargetProperty = null;
                            __gen_26.Bind(global::Avalonia.Controls.Border.BorderThicknessProperty, __gen_26_binding);
            var __gen_27 = __gen_26;
                            __gen_27.Bind(global::Avalonia.Controls.Border.CornerRadiusProperty, new global::Avalonia.Data.TemplateBinding(global::Avalonia.Controls.Primitives.TemplatedControl.CornerRadiusProperty).ProvideValue());
                // A 20 by 20 box exactly fills the 20-pixel column. Layout rounding is turned off
                // for the box and the viewbox.
                __gen_27.SetValue(global::Avalonia.Layout.Layoutable.UseLayoutRoundingProperty, false, global::Avalonia.Data.BindingPriority.Template);
                __gen_27.SetValue(global::Avalonia.Layout.Layoutable.HeightProperty, 20, global::Avalonia.Data.BindingPriority.Template);
                __gen_27.SetValue(global::Avalonia.Layout.Layoutable.WidthProperty, 20, global::Avalonia.Data.BindingPriority.Template);
                // Balances the push of the box border.
                __parentContext.PopParent();
                ((global::System.ComponentModel.ISupportInitialize)(__gen_20)).EndInit();
                var __gen_28 = __gen_18.Children;
                // The Viewbox shares the inner grid cell with the box border and is added after
                // it, so it draws on top and scales its panel to the available size.
                var __gen_29 = new global::Avalonia.Controls.Viewbox();
                var __gen_30 = __gen_29;
                ((global::System.ComponentModel.ISupportInitialize)(__gen_29)).BeginInit();
                __gen_28.Add((global::Avalonia.Controls.Control)__gen_29);
                var __gen_31 = __gen_30;
                var __gen_32 = __gen_30;
                    __parentContext.PushParent(__gen_32);
                var __gen_33 = __gen_32;
                __gen_33.SetValue(global::Avalonia.Layout.Layoutable.UseLayoutRoundingProperty, false, global::Avalonia.Data.BindingPriority.Template);
                var __gen_34 = __gen_33;
                var __gen_35 = new global::Avalonia.Controls.Panel();
                var __gen_36 = __gen_35;
                ((global::System.ComponentModel.ISupportInitialize)(__gen_35)).BeginInit();
                __gen_34.Child = (global::Avalonia.Controls.Control)__gen_35;
                var __gen_37 = __gen_36;
                var __gen_38 = __gen_36;
                    __parentContext.PushParent(__gen_38);
                var __gen_39 = __gen_38;
                var __gen_40 = __gen_38;
                var __gen_41 = __gen_38.Children;
                var __gen_42 = new global::Avalonia.Controls.Panel();
                var __gen_43 = __gen_42;
                ((global::System.ComponentModel.ISupportInitialize)(__gen_42)).BeginInit();
                __gen_41.Add((global::Avalonia.Controls.Control)__gen_42);
                var __gen_44 = __gen_43;
                var __gen_45 = __gen_43;
                // The 10 by 10 panel with a margin of 3 on each side gives the enclosing panel a
                // 16 by 16 extent (10 + 3 + 3), which the viewbox then scales.
                __gen_45.SetValue(global::Avalonia.Layout.Layoutable.WidthProperty, 10, global::Avalonia.Data.BindingPriority.Template);
                __gen_45.SetValue(global::Avalonia.Layout.Layoutable.HeightProperty, 10, global::Avalonia.Data.BindingPriority.Template);
                __gen_45.SetValue(global::Avalonia.Layout.Layoutable.MarginProperty, new global::Avalonia.Thickness(3, 3, 3, 3), global::Avalonia.Data.BindingPriority.Template);
                ((global::System.ComponentModel.ISupportInitialize)(__gen_42)).EndInit();
                var __gen_46 = __gen_39.Children;
                var __gen_47 = new global::Avalonia.Controls.Shapes.Path();
                var __gen_48 = __gen_47;
                ((global::System.ComponentModel.ISupportInitialize)(__gen_47)).BeginInit();
                __gen_46.Add((global::Avalonia.Controls.Control)__gen_47);
                var __gen_49 = __gen_48;
                var __gen_50 = __gen_48;
                    __parentContext.PushParent(__gen_50);
                var __gen_51 = __gen_50;
                // The glyph is named so that its appearance can be targeted by name.
                __gen_50.Name = "CheckGlyph";
                var __name_obj___3 = __gen_50;
                __parentContext.AvaloniaNameScope.Register("CheckGlyph",__name_obj___3);
                // The glyph starts fully transparent at template priority, so it stays invisible
                // unless a higher-priority value raises its opacity.
                __gen_51.SetValue(global::Avalonia.Visual.OpacityProperty, 0, global::Avalonia.Data.BindingPriority.Template);
                var __gen_52 = __gen_51;
                __parentContext.ProvideTargetProperty = global::Avalonia.Controls.Shapes.Shape.FillProperty;
                // The glyph fill comes from the unchecked foreground resource through the same
                // ProvideTargetProperty set-and-reset sequence used above.
                var __gen_52_binding = new global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension((object)"CheckBoxCheckGlyphForegroundUnchecked").ProvideValue(__parentContext);
                __parentContext.ProvideTargetProperty = null;
                            __gen_52.Bind(global::Avalonia.Controls.Shapes.Shape.FillProperty, __gen_52_binding);
                // Uniform stretch keeps the path's aspect ratio while it fills the panel.
                __gen_52.SetValue(global::Avalonia.Controls.Shapes.Shape.StretchProperty, global::Avalonia.Media.Stretch.Uniform, global::Avalonia.Data.BindingPriority.Template);
                __gen_52.SetValue(global::Avalonia.Layout.Layoutable.VerticalAlignmentProperty, global::Avalonia.Layout.VerticalAlignment.Center, global::Avalonia.Data.BindingPriority.Template);
                // The glyph is forced to left-to-right, so it is not mirrored when the control
                // lays out right to left.
                __gen_52.SetValue(global::Avalonia.Visual.FlowDirectionProperty, global::Avalonia.Media.FlowDirection.LeftToRight, global::Avalonia.Data.BindingPriority.Template);
                // Pops the glyph, then the two panels, then the viewbox and the inner grid,
                // mirroring the order in which they were pushed.
                __parentContext.PopParent();
                ((global::System.ComponentModel.ISupportInitialize)(__gen_47)).EndInit();
                __parentContext.PopParent();
                ((global::System.ComponentModel.ISupportInitialize)(__gen_35)).EndInit();
                __parentContext.PopParent();
                ((global::System.ComponentModel.ISupportInitialize)(__gen_29)).EndInit();
                __parentContext.PopParent();
                ((global::System.ComponentModel.ISupportInitialize)(__gen_14)).EndInit();
            var __gen_53 = __gen_2.Children;
            var __gen_54 = new global::Avalonia.Controls.Presenters.ContentPresenter();
            var __gen_55 = __gen_54;
            ((global::System.ComponentModel.ISupportInitialize)(__gen_54)).BeginInit();
            // The presenter is added to the outer grid through __gen_2, because __gen_1 now refers
            // to the inner grid.
            __gen_53.Add((global::Avalonia.Controls.Control)__gen_54);
            var __gen_56 = __gen_55;
            var __gen_57 = __gen_55;
            __gen_55.Name = "ContentPresenter";
            var __name_obj___4 = __gen_55;
            __parentContext.AvaloniaNameScope.Register("ContentPresenter",__name_obj___4);
                        // The control's ContentTemplate and Content are forwarded, so whatever the
                        // checkbox holds is shown in the text column.
                        __gen_57.Bind(global::Avalonia.Controls.Presenters.ContentPresenter.ContentTemplateProperty, new global::Avalonia.Data.TemplateBinding(global::Avalonia.Controls.ContentControl.ContentTemplateProperty).ProvideValue());
            var __gen_58 = __gen_57;
                    // Content is applied through the XamlDynamicSetters helper at template
                    // priority rather than through a direct Bind call.
                    XamlDynamicSetters.SetValue(__gen_58,global::Avalonia.Data.BindingPriority.Template,new global::Avalonia.Data.TemplateBinding(global::Avalonia.Controls.ContentControl.ContentProperty).ProvideValue());
            var __gen_59 = __gen_58;
                            // The control's Padding becomes the presenter's Margin, which sets the
                            // gap between the box and the content.
                            __gen_59.Bind(global::Avalonia.Layout.Layoutable.MarginProperty, new global::Avalonia.Data.TemplateBinding(global::Avalonia.Controls.Primitives.TemplatedControl.PaddingProperty).ProvideValue());
                // With RecognizesAccessKey set, an access-key marker in text content is handled by
                // the presenter.
                __gen_59.SetValue(global::Avalonia.Controls.Presenters.ContentPresenter.RecognizesAccessKeyProperty, true, global::Avalonia.Data.BindingPriority.Template);
                            // The control's content alignment settings position the presenter
                            // within its column.
                            __gen_59.Bind(global::Avalonia.Layout.Layoutable.HorizontalAlignmentProperty, new global::Avalonia.Data.TemplateBinding(global::Avalonia.Controls.ContentControl.HorizontalContentAlignmentProperty).ProvideValue());
            var __gen_60 = __gen_59;
                            __gen_60.Bind(global::Avalonia.Layout.Layoutable.VerticalAlignmentProperty, new global::Avalonia.Data.TemplateBinding(global::Avalonia.Controls.ContentControl.VerticalContentAlignmentProperty).ProvideValue());
                // Wrapping lets long text flow onto extra lines inside the star column instead of
                // being clipped.
                __gen_60.SetValue(global::Avalonia.Controls.Presenters.ContentPresenter.TextWrappingProperty, global::Avalonia.Media.TextWrapping.Wrap, global::Avalonia.Data.BindingPriority.Template);
            // Column 1 places the content to the right of the 20-pixel box column.
            __gen_60.SetValue(global::Avalonia.Controls.Grid.ColumnProperty, 1, global::Avalonia.Data.BindingPriority.Template);
                ((global::System.ComponentModel.ISupportInitialize)(__gen_54)).EndInit();
                // Balances the push of the outer grid. The EndInit that follows goes through
                // __gen_1__parentContext, which is the same object as __intRoot.
                __parentContext.PopParent();
                ((global::System.ComponentModel.ISupportInitialize)(__gen_1__parentContext)).EndInit();
                // Returns the outer grid, with all named parts registered in this call's context.
                return __intRoot;
            }
        }
        internal partial class XamlXmlNamespaceInfoProvider: global::Avalonia.Markup.Xaml.XamlIl.Runtime.IAvaloniaXamlIlXmlNamespaceInfoProvider {public static global::Avalonia.Markup.Xaml.XamlIl.Runtime.IAvaloniaXamlIlXmlNamespaceInfoProvider Singleton = new XamlXmlNamespaceInfoProvider();  }
    }
}
#pragma warning restore 618
#pragma warning restore 219
#pragma warning restore 169
#pragma warning restore 1591
