/*
 * Builds the Avalonia control theme for each CheckBox it is applied to. It starts with base
 * setters for padding, corner radius, foreground, content alignment, focus adorner and control
 * template, then adds nested styles keyed on :pointerover, :disabled and :checked. A single static
 * method creates a context from the service provider and hands that context to two deferred
 * template factories. It assembles the whole setter and style tree in one object initializer and
 * returns it. Nested styles anchor on the theme's own target and mostly reach into named template
 * parts through the template selector. Avalonia settles overlapping matches by declaration order,
 * so the later :checked block and its children override the earlier hover rules, and reordering
 * the blocks changes which colors win.
 */
namespace mireTro.Installer.Ui.Themes
{
    public partial class CheckBoxThemeBuilder
    {
        private partial class ThemeBuildClosure
        {
            /// <summary>
            /// Marked unsafe because it takes the addresses of static builder methods as function
            /// pointers for the template factories. Each call allocates a new ControlTheme with new
            /// brushes, selectors and templates, and nothing is cached here, so two calls give two
            /// independent themes.
            /// </summary>
            public static unsafe object BuildCheckBoxTheme(global::System.IServiceProvider sp)
            {
                // The context is created once from the incoming service provider and captured by
                // both deferred factories, so the focus adorner and the control template are later
                // built against this same context rather than each creating its own.
                var ctx = CreateContext(sp);
                // Setters hold the unconditional base values. Children hold nested styles whose
                // selectors start from the theme target through Nesting(null), the code form of
                // the ^ anchor in theme markup.
                var resRoot = new global::Avalonia.Styling.ControlTheme()
                {
                    // TargetType limits the theme to CheckBox; the ContentControl and
                    // TemplatedControl properties set below apply because CheckBox derives from
                    // those classes.
                    TargetType = typeof(global::Avalonia.Controls.CheckBox),
                    Setters = {
                        new global::Avalonia.Styling.Setter()
                        {
                            // Thickness(8, 0, 0, 0) means left 8, top 0, right 0, bottom 0, so
                            // only the left edge is padded, by 8 device-independent units.
                            Property = global::Avalonia.Controls.Primitives.TemplatedControl.PaddingProperty,
                            Value = new global::Avalonia.Thickness(8, 0, 0, 0)
                        },
                        new global::Avalonia.Styling.Setter()
                        {
                            // Uniform radius of 3 on all four corners. As a TemplatedControl
                            // property it affects the visuals only where the template binds it to
                            // a part.
                            Property = global::Avalonia.Controls.Primitives.TemplatedControl.CornerRadiusProperty,
                            Value = new global::Avalonia.CornerRadius(3, 3, 3, 3)
                        },
                        new global::Avalonia.Styling.Setter()
                        {
                            // Base foreground is a fixed packed ARGB brush rather than a dynamic
                            // resource, so it does not follow changes to the active resource
                            // dictionaries. The :checked block and the ContentPresenter hover
                            // rules set this same packed value again.
                            Property = global::Avalonia.Controls.Primitives.TemplatedControl.ForegroundProperty,
                            Value = new global::Avalonia.Media.Immutable.ImmutableSolidColorBrush(4294967295)
                        },
                        new global::Avalonia.Styling.Setter()
                        {
                            // Left and Center act as defaults for placing content inside its slot;
                            // a value set locally on a CheckBox outranks these style setters.
                            Property = global::Avalonia.Controls.ContentControl.HorizontalContentAlignmentProperty,
                            Value = global::Avalonia.Layout.HorizontalAlignment.Left
                        },
                        new global::Avalonia.Styling.Setter()
                        {
                            Property = global::Avalonia.Controls.ContentControl.VerticalContentAlignmentProperty,
                            Value = global::Avalonia.Layout.VerticalAlignment.Center
                        },
                        new global::Avalonia.Styling.Setter()
                        {
                            // The focus adorner is given as a template, not a ready control, so a
                            // new adorner visual can be built whenever focus has to be shown on a
                            // CheckBox.
                            Property = global::Avalonia.Controls.Control.FocusAdornerProperty,
                            Value = new global::Avalonia.Markup.Xaml.Templates.FocusAdornerTemplate()
                            {
                                // Build_2's address is cast to a native-int function pointer and
                                // passed along with ctx. The runtime helper wraps it in a factory
                                // that calls Build_2 when the adorner content is needed, so
                                // nothing inside the adorner is created while the theme itself is
                                // being built.
                                Content = global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<global::Avalonia.Controls.Control>(
                                    (nint)(delegate*<global::System.IServiceProvider, object>)&Build_2, ctx)
                            }
                        },
                        new global::Avalonia.Styling.Setter()
                        {
                            // TemplateProperty supplies the control's visual tree. The parts that
                            // the nested styles target (PART_Border, NormalRectangle, CheckGlyph,
                            // ContentPresenter) must exist in that tree with exactly these names
                            // and types, or those rules match nothing.
                            Property = global::Avalonia.Controls.Primitives.TemplatedControl.TemplateProperty,
                            Value = new global::Avalonia.Markup.Xaml.Templates.ControlTemplate()
                            {
                                // Same deferred pattern as the focus adorner but with Build_3, so
                                // each CheckBox using the theme gets its own instance of the
                                // template content when the template is applied.
                                Content = global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<global::Avalonia.Controls.Control>(
                                    (nint)(delegate*<global::System.IServiceProvider, object>)&Build_3, ctx)
                            }
                        }
                    },
                    Children = {
                        new global::Avalonia.Styling.Style()
                        {
                            // Class with the ':pointerover' string selects the pseudo-class that
                            // is present while the pointer is over the control. Nothing here
                            // excludes :checked, so these rules also match a checked box; only the
                            // later :checked blocks keep them from winning there.
                            Selector = global::Avalonia.Styling.Selectors.Class(global::Avalonia.Styling.Selectors.Nesting(null), ":pointerover"),
                            Children = {
                                new global::Avalonia.Styling.Style()
                                {
                                    // Template(...) restricts the match to controls inside the
                                    // CheckBox template, and OfType plus Name require a
                                    // ContentPresenter named ContentPresenter. Renaming either one
                                    // in the template makes this rule stop matching without any
                                    // error.
                                    Selector = global::Avalonia.Styling.Selectors.Name(global::Avalonia.Styling.Selectors.OfType(global::Avalonia.Styling.Selectors.Template(global::Avalonia.Styling.Selectors.Nesting(null)), typeof(global::Avalonia.Controls.Presenters.ContentPresenter)), "ContentPresenter"),
                                    Setters = {
                                        new global::Avalonia.Styling.Setter()
                                        {
                                            Property = global::Avalonia.Controls.Presenters.ContentPresenter.ForegroundProperty,
                                            Value = new global::Avalonia.Media.Immutable.ImmutableSolidColorBrush(4294967295)
                                        }
                                    }
                                },
                                new global::Avalonia.Styling.Style()
                                {
                                    // Hover colors for the outer border come from dynamic
                                    // resources. They are looked up by key in the resources in
                                    // scope and update if those resources change, unlike the fixed
                                    // brushes used for NormalRectangle just below.
                                    Selector = global::Avalonia.Styling.Selectors.Name(global::Avalonia.Styling.Selectors.OfType(global::Avalonia.Styling.Selectors.Template(global::Avalonia.Styling.Selectors.Nesting(null)), typeof(global::Avalonia.Controls.Border)), "PART_Border"),
                                    Setters = {
                                        new global::Avalonia.Styling.Setter()
                                        {
                                            Property = global::Avalonia.Controls.Border.BackgroundProperty,
                                            Value = new global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension("CheckBoxBackgroundUncheckedPointerOver")
                                        },
                                        new global::Avalonia.Styling.Setter()
                                        {
                                            Property = global::Avalonia.Controls.Border.BorderBrushProperty,
                                            Value = new global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension("CheckBoxBorderBrushUncheckedPointerOver")
                                        }
                                    }
                                },
                                new global::Avalonia.Styling.Style()
                                {
                                    // NormalRectangle gets fixed packed colors on hover. Trace for
                                    // an unchecked box under the pointer: only this block and the
                                    // base setters match, so its background is the 4279505940
                                    // brush and its border the 4284769380 brush.
                                    Selector = global::Avalonia.Styling.Selectors.Name(global::Avalonia.Styling.Selectors.OfType(global::Avalonia.Styling.Selectors.Template(global::Avalonia.Styling.Selectors.Nesting(null)), typeof(global::Avalonia.Controls.Border)), "NormalRectangle"),
                                    Setters = {
                                        new global::Avalonia.Styling.Setter()
                                        {
                                            // The 4284769380 border value recurs in every
                                            // NormalRectangle rule except the :checked:disabled
                                            // one, which switches to resource keys instead.
                                            Property = global::Avalonia.Controls.Border.BorderBrushProperty,
                                            Value = new global::Avalonia.Media.Immutable.ImmutableSolidColorBrush(4284769380)
                                        },
                                        new global::Avalonia.Styling.Setter()
                                        {
                                            Property = global::Avalonia.Controls.Border.BackgroundProperty,
                                            Value = new global::Avalonia.Media.Immutable.ImmutableSolidColorBrush(4279505940)
                                        }
                                    }
                                },
                                new global::Avalonia.Styling.Style()
                                {
                                    // The glyph fill changes on hover even when the box is
                                    // unchecked, so whatever the CheckGlyph path shows in that
                                    // state takes the UncheckedPointerOver resource.
                                    Selector = global::Avalonia.Styling.Selectors.Name(global::Avalonia.Styling.Selectors.OfType(global::Avalonia.Styling.Selectors.Template(global::Avalonia.Styling.Selectors.Nesting(null)), typeof(global::Avalonia.Controls.Shapes.Path)), "CheckGlyph"),
                                    Setters = {
                                        new global::Avalonia.Styling.Setter()
                                        {
                                            Property = global::Avalonia.Controls.Shapes.Shape.FillProperty,
                                            Value = new global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension("CheckBoxCheckGlyphForegroundUncheckedPointerOver")
                                        }
                                    }
                                }
                            }
                        },
                        new global::Avalonia.Styling.Style()
                        {
                            // This top-level :disabled rule does not depend on :checked, so it
                            // applies to unchecked and checked boxes alike. The :checked:disabled
                            // block further down adds its resource colors on top of it rather than
                            // replacing it.
                            Selector = global::Avalonia.Styling.Selectors.Class(global::Avalonia.Styling.Selectors.Nesting(null), ":disabled"),
                            Setters = {
                                new global::Avalonia.Styling.Setter()
                                {
                                    // Opacity on a Visual also fades its children, so at 0.35 the
                                    // box, glyph and text together render at 35 percent.
                                    Property = global::Avalonia.Visual.OpacityProperty,
                                    Value = 0.35
                                }
                            }
                        },
                        new global::Avalonia.Styling.Style()
                        {
                            // Everything under :checked is declared after the hover and disabled
                            // blocks above, so where both set the same property, the values here
                            // win. Background and BorderBrush here go on the CheckBox itself,
                            // whereas the hover blocks color the template borders directly. The
                            // control-level values reach a part only through whatever the template
                            // binds.
                            Selector = global::Avalonia.Styling.Selectors.Class(global::Avalonia.Styling.Selectors.Nesting(null), ":checked"),
                            Setters = {
                                new global::Avalonia.Styling.Setter()
                                {
                                    // Sets Foreground to the same packed value as the base setter,
                                    // so changing only one of the two makes checked and unchecked
                                    // text differ.
                                    Property = global::Avalonia.Controls.Primitives.TemplatedControl.ForegroundProperty,
                                    Value = new global::Avalonia.Media.Immutable.ImmutableSolidColorBrush(4294967295)
                                },
                                new global::Avalonia.Styling.Setter()
                                {
                                    // CheckBoxBackgroundChecked and the BorderBrush key below are
                                    // resolved at runtime. If a resource dictionary redefines
                                    // them, checked boxes pick up the new brushes without this
                                    // theme being rebuilt.
                                    Property = global::Avalonia.Controls.Primitives.TemplatedControl.BackgroundProperty,
                                    Value = new global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension("CheckBoxBackgroundChecked")
                                },
                                new global::Avalonia.Styling.Setter()
                                {
                                    Property = global::Avalonia.Controls.Primitives.TemplatedControl.BorderBrushProperty,
                                    Value = new global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension("CheckBoxBorderBrushChecked")
                                }
                            },
                            Children = {
                                new global::Avalonia.Styling.Style()
                                {
                                    // Trace for a checked box without hover: the base hover rules
                                    // do not match, so this block alone sets NormalRectangle. That
                                    // gives the 4280163870 background, which appears nowhere else
                                    // in the theme.
                                    Selector = global::Avalonia.Styling.Selectors.Name(global::Avalonia.Styling.Selectors.OfType(global::Avalonia.Styling.Selectors.Template(global::Avalonia.Styling.Selectors.Nesting(null)), typeof(global::Avalonia.Controls.Border)), "NormalRectangle"),
                                    Setters = {
                                        new global::Avalonia.Styling.Setter()
                                        {
                                            Property = global::Avalonia.Controls.Border.BorderBrushProperty,
                                            Value = new global::Avalonia.Media.Immutable.ImmutableSolidColorBrush(4284769380)
                                        },
                                        new global::Avalonia.Styling.Setter()
                                        {
                                            Property = global::Avalonia.Controls.Border.BackgroundProperty,
                                            Value = new global::Avalonia.Media.Immutable.ImmutableSolidColorBrush(4280163870)
                                        }
                                    }
                                },
                                new global::Avalonia.Styling.Style()
                                {
                                    // Data, Width and Opacity for the glyph are set only while
                                    // :checked is present. When the class is removed, these
                                    // setters stop applying and the Path falls back to whatever
                                    // lower-priority values it has.
                                    Selector = global::Avalonia.Styling.Selectors.Name(global::Avalonia.Styling.Selectors.OfType(global::Avalonia.Styling.Selectors.Template(global::Avalonia.Styling.Selectors.Nesting(null)), typeof(global::Avalonia.Controls.Shapes.Path)), "CheckGlyph"),
                                    Setters = {
                                        new global::Avalonia.Styling.Setter()
                                        {
                                            Property = global::Avalonia.Controls.Shapes.Shape.FillProperty,
                                            Value = new global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension("CheckBoxCheckGlyphForegroundChecked")
                                        },
                                        new global::Avalonia.Styling.Setter()
                                        {
                                            // Geometry.Parse turns the path-markup string into a
                                            // Geometry once, while the theme is being built,
                                            // rather than each time a box becomes checked.
                                            Property = global::Avalonia.Controls.Shapes.Path.DataProperty,
                                            Value = global::Avalonia.Media.Geometry.Parse("M16.145,2.571c-0.272-0.273-0.718-0.273-0.99,0L6.92,10.804l-4.241-4.27c-0.272-0.274-0.715-0.274-0.989,0L0.204,8.019c-0.272,0.271-0.272,0.717,0,0.99l6.217,6.258c0.272,0.271,0.715,0.271,0.99,0L17.63,5.047c0.276-0.273,0.276-0.72,0-0.994L16.145,2.571z")
                                        },
                                        new global::Avalonia.Styling.Setter()
                                        {
                                            // Fixes the glyph width at 10 while checked. Height is
                                            // not set here, so it comes from the Path's other
                                            // layout inputs.
                                            Property = global::Avalonia.Layout.Layoutable.WidthProperty,
                                            Value = 10.0
                                        },
                                        new global::Avalonia.Styling.Setter()
                                        {
                                            // Opacity 1.0 makes the glyph fully opaque in its own
                                            // right. When the box is also disabled, this is
                                            // multiplied by the control's 0.35, so the glyph shows
                                            // at 0.35 on screen.
                                            Property = global::Avalonia.Visual.OpacityProperty,
                                            Value = 1.0
                                        }
                                    }
                                },
                                new global::Avalonia.Styling.Style()
                                {
                                    // This :pointerover is nested inside :checked, so it matches
                                    // only when both classes are present. Trace for a checked box
                                    // under the pointer: the base hover block sets
                                    // NormalRectangle's background to 4279505940, the :checked
                                    // block then sets 4280163870, and this later block sets
                                    // 4279505940 again, so hovered checked and unchecked boxes
                                    // share that rectangle color.
                                    Selector = global::Avalonia.Styling.Selectors.Class(global::Avalonia.Styling.Selectors.Nesting(null), ":pointerover"),
                                    Children = {
                                        new global::Avalonia.Styling.Style()
                                        {
                                            // Repeats the ContentPresenter foreground from the
                                            // base hover rule, using the same packed value.
                                            Selector = global::Avalonia.Styling.Selectors.Name(global::Avalonia.Styling.Selectors.OfType(global::Avalonia.Styling.Selectors.Template(global::Avalonia.Styling.Selectors.Nesting(null)), typeof(global::Avalonia.Controls.Presenters.ContentPresenter)), "ContentPresenter"),
                                            Setters = {
                                                new global::Avalonia.Styling.Setter()
                                                {
                                                    Property = global::Avalonia.Controls.Presenters.ContentPresenter.ForegroundProperty,
                                                    Value = new global::Avalonia.Media.Immutable.ImmutableSolidColorBrush(4294967295)
                                                }
                                            }
                                        },
                                        new global::Avalonia.Styling.Style()
                                        {
                                            // Replaces the unchecked hover resources on
                                            // PART_Border with the CheckedPointerOver keys.
                                            // Because it is declared later, it wins over the base
                                            // hover block whenever both match.
                                            Selector = global::Avalonia.Styling.Selectors.Name(global::Avalonia.Styling.Selectors.OfType(global::Avalonia.Styling.Selectors.Template(global::Avalonia.Styling.Selectors.Nesting(null)), typeof(global::Avalonia.Controls.Border)), "PART_Border"),
                                            Setters = {
                                                new global::Avalonia.Styling.Setter()
                                                {
                                                    Property = global::Avalonia.Controls.Border.BackgroundProperty,
                                                    Value = new global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension("CheckBoxBackgroundCheckedPointerOver")
                                                },
                                                new global::Avalonia.Styling.Setter()
                                                {
                                                    Property = global::Avalonia.Controls.Border.BorderBrushProperty,
                                                    Value = new global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension("CheckBoxBorderBrushCheckedPointerOver")
                                                }
                                            }
                                        },
                                        new global::Avalonia.Styling.Style()
                                        {
                                            // Without this block, the checked rectangle background
                                            // would persist under hover, because it is declared
                                            // after the base hover block and would override it.
                                            Selector = global::Avalonia.Styling.Selectors.Name(global::Avalonia.Styling.Selectors.OfType(global::Avalonia.Styling.Selectors.Template(global::Avalonia.Styling.Selectors.Nesting(null)), typeof(global::Avalonia.Controls.Border)), "NormalRectangle"),
                                            Setters = {
                                                new global::Avalonia.Styling.Setter()
                                                {
                                                    Property = global::Avalonia.Controls.Border.BorderBrushProperty,
                                                    Value = new global::Avalonia.Media.Immutable.ImmutableSolidColorBrush(4284769380)
                                                },
                                                new global::Avalonia.Styling.Setter()
                                                {
                                                    Property = global::Avalonia.Controls.Border.BackgroundProperty,
                                                    Value = new global::Avalonia.Media.Immutable.ImmutableSolidColorBrush(4279505940)
                                                }
                                            }
                                        },
                                        new global::Avalonia.Styling.Style()
                                        {
                                            // Overrides the glyph fill from the base hover block,
                                            // which would otherwise still apply. Data, Width and
                                            // Opacity from the :checked glyph rule stay in effect
                                            // because this block sets only Fill.
                                            Selector = global::Avalonia.Styling.Selectors.Name(global::Avalonia.Styling.Selectors.OfType(global::Avalonia.Styling.Selectors.Template(global::Avalonia.Styling.Selectors.Nesting(null)), typeof(global::Avalonia.Controls.Shapes.Path)), "CheckGlyph"),
                                            Setters = {
                                                new global::Avalonia.Styling.Setter()
                                                {
                                                    Property = global::Avalonia.Controls.Shapes.Shape.FillProperty,
                                                    Value = new global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension("CheckBoxCheckGlyphForegroundCheckedPointerOver")
                                                }
                                            }
                                        }
                                    }
                                },
                                new global::Avalonia.Styling.Style()
                                {
                                    // Pressed styling exists only for a checked box. An unchecked
                                    // box being pressed has no :pressed block of its own and shows
                                    // whichever other rules match, such as the hover ones if the
                                    // pointer is over it.
                                    Selector = global::Avalonia.Styling.Selectors.Class(global::Avalonia.Styling.Selectors.Nesting(null), ":pressed"),
                                    Children = {
                                        new global::Avalonia.Styling.Style()
                                        {
                                            // Declared after the checked hover block, so when a
                                            // checked box is both hovered and pressed, these
                                            // pressed values are the ones applied.
                                            Selector = global::Avalonia.Styling.Selectors.Name(global::Avalonia.Styling.Selectors.OfType(global::Avalonia.Styling.Selectors.Template(global::Avalonia.Styling.Selectors.Nesting(null)), typeof(global::Avalonia.Controls.Presenters.ContentPresenter)), "ContentPresenter"),
                                            Setters = {
                                                new global::Avalonia.Styling.Setter()
                                                {
                                                    Property = global::Avalonia.Controls.Presenters.ContentPresenter.ForegroundProperty,
                                                    Value = new global::Avalonia.Media.Immutable.ImmutableSolidColorBrush(4294967295)
                                                }
                                            }
                                        },
                                        new global::Avalonia.Styling.Style()
                                        {
                                            // PART_Border switches to the CheckedPressed resource
                                            // keys. NormalRectangle below keeps the same fixed
                                            // colors as in the hover case, so pressing changes the
                                            // outer border but not the inner rectangle.
                                            Selector = global::Avalonia.Styling.Selectors.Name(global::Avalonia.Styling.Selectors.OfType(global::Avalonia.Styling.Selectors.Template(global::Avalonia.Styling.Selectors.Nesting(null)), typeof(global::Avalonia.Controls.Border)), "PART_Border"),
                                            Setters = {
                                                new global::Avalonia.Styling.Setter()
                                                {
                                                    Property = global::Avalonia.Controls.Border.BackgroundProperty,
                                                    Value = new global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension("CheckBoxBackgroundCheckedPressed")
                                                },
                                                new global::Avalonia.Styling.Setter()
                                                {
                                                    Property = global::Avalonia.Controls.Border.BorderBrushProperty,
                                                    Value = new global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension("CheckBoxBorderBrushCheckedPressed")
                                                }
                                            }
                                        },
                                        new global::Avalonia.Styling.Style()
                                        {
                                            Selector = global::Avalonia.Styling.Selectors.Name(global::Avalonia.Styling.Selectors.OfType(global::Avalonia.Styling.Selectors.Template(global::Avalonia.Styling.Selectors.Nesting(null)), typeof(global::Avalonia.Controls.Border)), "NormalRectangle"),
                                            Setters = {
                                                new global::Avalonia.Styling.Setter()
                                                {
                                                    Property = global::Avalonia.Controls.Border.BorderBrushProperty,
                                                    Value = new global::Avalonia.Media.Immutable.ImmutableSolidColorBrush(4284769380)
                                                },
                                                new global::Avalonia.Styling.Setter()
                                                {
                                                    Property = global::Avalonia.Controls.Border.BackgroundProperty,
                                                    Value = new global::Avalonia.Media.Immutable.ImmutableSolidColorBrush(4279505940)
                                                }
                                            }
                                        },
                                        new global::Avalonia.Styling.Style()
                                        {
                                            // Glyph fill for the checked pressed state. Like the
                                            // hover override, it leaves the checked glyph's shape,
                                            // width and opacity untouched.
                                            Selector = global::Avalonia.Styling.Selectors.Name(global::Avalonia.Styling.Selectors.OfType(global::Avalonia.Styling.Selectors.Template(global::Avalonia.Styling.Selectors.Nesting(null)), typeof(global::Avalonia.Controls.Shapes.Path)), "CheckGlyph"),
                                            Setters = {
                                                new global::Avalonia.Styling.Setter()
                                                {
                                                    Property = global::Avalonia.Controls.Shapes.Shape.FillProperty,
                                                    Value = new global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension("CheckBoxCheckGlyphForegroundCheckedPressed")
                                                }
                                            }
                                        }
                                    }
                                },
                                new global::Avalonia.Styling.Style()
                                {
                                    // Covers a box that is checked and disabled at once. Declared
                                    // last under :checked, its resource colors override the
                                    // checked, hover and pressed values for the parts it names,
                                    // while the top-level :disabled opacity of 0.35 still applies
                                    // to the whole control.
                                    Selector = global::Avalonia.Styling.Selectors.Class(global::Avalonia.Styling.Selectors.Nesting(null), ":disabled"),
                                    Children = {
                                        new global::Avalonia.Styling.Style()
                                        {
                                            // Unlike the other part rules here, this one uses
                                            // Descendant rather than Template. It therefore
                                            // matches a ContentPresenter named ContentPresenter by
                                            // its descendant relation to the CheckBox, not by
                                            // membership in the template.
                                            Selector = global::Avalonia.Styling.Selectors.Name(global::Avalonia.Styling.Selectors.OfType(global::Avalonia.Styling.Selectors.Descendant(global::Avalonia.Styling.Selectors.Nesting(null)), typeof(global::Avalonia.Controls.Presenters.ContentPresenter)), "ContentPresenter"),
                                            Setters = {
                                                new global::Avalonia.Styling.Setter()
                                                {
                                                    Property = global::Avalonia.Controls.Presenters.ContentPresenter.ForegroundProperty,
                                                    Value = new global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension("CheckBoxForegroundCheckedDisabled")
                                                }
                                            }
                                        },
                                        new global::Avalonia.Styling.Style()
                                        {
                                            // Outer border colors for the disabled checked state
                                            // come from the CheckedDisabled resource keys.
                                            Selector = global::Avalonia.Styling.Selectors.Name(global::Avalonia.Styling.Selectors.OfType(global::Avalonia.Styling.Selectors.Template(global::Avalonia.Styling.Selectors.Nesting(null)), typeof(global::Avalonia.Controls.Border)), "PART_Border"),
                                            Setters = {
                                                new global::Avalonia.Styling.Setter()
                                                {
                                                    Property = global::Avalonia.Controls.Border.BackgroundProperty,
                                                    Value = new global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension("CheckBoxBackgroundCheckedDisabled")
                                                },
                                                new global::Avalonia.Styling.Setter()
                                                {
                                                    Property = global::Avalonia.Controls.Border.BorderBrushProperty,
                                                    Value = new global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension("CheckBoxBorderBrushCheckedDisabled")
                                                }
                                            }
                                        },
                                        new global::Avalonia.Styling.Style()
                                        {
                                            // This is the only NormalRectangle rule that uses
                                            // resource keys instead of fixed packed brushes. Among
                                            // the rectangle states these rules style, only the
                                            // disabled checked look can be restyled through
                                            // resource dictionaries.
                                            Selector = global::Avalonia.Styling.Selectors.Name(global::Avalonia.Styling.Selectors.OfType(global::Avalonia.Styling.Selectors.Template(global::Avalonia.Styling.Selectors.Nesting(null)), typeof(global::Avalonia.Controls.Border)), "NormalRectangle"),
                                            Setters = {
                                                new global::Avalonia.Styling.Setter()
                                                {
                                                    Property = global::Avalonia.Controls.Border.BorderBrushProperty,
                                                    Value = new global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension("CheckBoxCheckBackgroundStrokeCheckedDisabled")
                                                },
                                                new global::Avalonia.Styling.Setter()
                                                {
                                                    Property = global::Avalonia.Controls.Border.BackgroundProperty,
                                                    Value = new global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension("CheckBoxCheckBackgroundFillCheckedDisabled")
                                                }
                                            }
                                        },
                                        new global::Avalonia.Styling.Style()
                                        {
                                            // Glyph fill for the disabled checked state. With the
                                            // control at 0.35 opacity and the glyph's own opacity
                                            // at 1.0, the glyph renders at 0.35.
                                            Selector = global::Avalonia.Styling.Selectors.Name(global::Avalonia.Styling.Selectors.OfType(global::Avalonia.Styling.Selectors.Template(global::Avalonia.Styling.Selectors.Nesting(null)), typeof(global::Avalonia.Controls.Shapes.Path)), "CheckGlyph"),
                                            Setters = {
                                                new global::Avalonia.Styling.Setter()
                                                {
                                                    Property = global::Avalonia.Controls.Shapes.Shape.FillProperty,
                                                    Value = new global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension("CheckBoxCheckGlyphForegroundCheckedDisabled")
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                };
                // The finished theme is returned typed as object, so a caller that needs the
                // ControlTheme API has to cast it. Its focus adorner and template content are
                // still unbuilt at this point and are created only when applied.
                return resRoot;
            }
        }
    }
}
