/*
 * Builds the Avalonia ControlTheme for TextBox controls at runtime and hands it back as the result
 * of Build_1. Build_1 creates the theme, adds its base setters, then adds nested styles for the
 * pointer-over, focus and disabled states, and finally a Template setter. Every builder starts by
 * calling CreateContext, which ties a XAML context to the TextBox.axaml resource URI and, when the
 * caller's provider offers one, to the root ResourceDictionary. The focus adorner and the control
 * template are not built here. Build_1 hands pointers to Build_2 and Build_3 to a deferred factory
 * along with its context, so those visuals are created later, each time the factory is invoked.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Versioning;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using Avalonia.Media.TextFormatting.Unicode;
using Avalonia.Controls.Shapes;
using Avalonia.Media.Transformation;
using Avalonia.Data.Core;
using Avalonia.Metadata;
using Avalonia.Platform;
#pragma warning disable 612, 618
#nullable enable
namespace mireTro.Installer.Ui.Themes {
    public partial class CompiledThemes
    {
        private partial class XamlClosure_5
        {
            /// <summary>
            /// Returns the finished theme as an object. The param is only passed on to
            /// CreateContext, so a null provider still yields a working context, just one without a
            /// RootObject.
            /// </summary>
            public static unsafe object Build_1(global::System.IServiceProvider param)
            {
                var __xamlIlSp0 = param;
                var __xamlIlContext = CreateContext(__xamlIlSp0);
                var __xamlIlControlTheme_i1 = new global::Avalonia.Styling.ControlTheme();
                var __xamlIlControlTheme_i = __xamlIlControlTheme_i1;
                // The theme stays on the context's parent stack for the whole build. The final
                // PopParent just before the return balances this push.
                __xamlIlContext.PushParent(__xamlIlControlTheme_i);
                __xamlIlControlTheme_i.TargetType = typeof(Avalonia.Controls.TextBox);
                // The names i1, i, i2 and i3 all refer to one ControlTheme instance, so setters
                // and styles added through any of them end up in the same theme.
                var __xamlIlControlTheme_i2 = __xamlIlControlTheme_i;
                // These plain setters apply to every TextBox using this theme unless a state style
                // below or a local value on the control overrides them.
                __xamlIlControlTheme_i.Add((Avalonia.Styling.SetterBase) new global::Avalonia.Styling.Setter {
                    Property = Avalonia.Layout.Layoutable.MinHeightProperty,
                    Value = 25d
                });
                __xamlIlControlTheme_i2.Add((Avalonia.Styling.SetterBase) new global::Avalonia.Styling.Setter {
                    Property = Avalonia.Controls.Primitives.TemplatedControl.FontSizeProperty,
                    Value = 14d
                });
                // Thickness takes left, top, right, bottom, so this gives 6 units of horizontal
                // and 4 units of vertical space around the text.
                __xamlIlControlTheme_i2.Add((Avalonia.Styling.SetterBase) new global::Avalonia.Styling.Setter {
                    Property = Avalonia.Controls.Primitives.TemplatedControl.PaddingProperty,
                    Value = new Avalonia.Thickness(6, 4, 6, 4)
                });
                __xamlIlControlTheme_i2.Add((Avalonia.Styling.SetterBase) new global::Avalonia.Styling.Setter {
                    Property = Avalonia.Controls.Primitives.TemplatedControl.BorderThicknessProperty,
                    Value = new Avalonia.Thickness(1, 1, 1, 1)
                });
                __xamlIlControlTheme_i2.Add((Avalonia.Styling.SetterBase) new global::Avalonia.Styling.Setter {
                    // Immutable brushes can be shared by every control the theme is applied to,
                    // because no control can change them in place.
                    Property = Avalonia.Controls.Primitives.TemplatedControl.BorderBrushProperty,
                    Value = new Avalonia.Media.Immutable.ImmutableSolidColorBrush(4284769380)
                });
                __xamlIlControlTheme_i2.Add((Avalonia.Styling.SetterBase) new global::Avalonia.Styling.Setter {
                    Property = Avalonia.Controls.Primitives.TemplatedControl.CornerRadiusProperty,
                    Value = new Avalonia.CornerRadius(3, 3, 3, 3)
                });
                __xamlIlControlTheme_i2.Add((Avalonia.Styling.SetterBase) new global::Avalonia.Styling.Setter {
                    // The same colour value reappears in the pointer-over border style, so
                    // hovering leaves the fill of the inner border unchanged.
                    Property = Avalonia.Controls.Primitives.TemplatedControl.BackgroundProperty,
                    Value = new Avalonia.Media.Immutable.ImmutableSolidColorBrush(4279506456)
                });
                __xamlIlControlTheme_i2.Add((Avalonia.Styling.SetterBase) new global::Avalonia.Styling.Setter {
                    Property = Avalonia.Controls.TextBox.SelectionBrushProperty,
                    Value = new Avalonia.Media.Immutable.ImmutableSolidColorBrush(4278221015)
                });
                __xamlIlControlTheme_i2.Add((Avalonia.Styling.SetterBase) new global::Avalonia.Styling.Setter {
                    // Foreground and CaretBrush get the same value, and the pointer-over and focus
                    // styles set Foreground to it again, so the text colour stays the same in
                    // those states.
                    Property = Avalonia.Controls.Primitives.TemplatedControl.ForegroundProperty,
                    Value = new Avalonia.Media.Immutable.ImmutableSolidColorBrush(4293980400)
                });
                __xamlIlControlTheme_i2.Add((Avalonia.Styling.SetterBase) new global::Avalonia.Styling.Setter {
                    Property = Avalonia.Controls.TextBox.CaretBrushProperty,
                    Value = new Avalonia.Media.Immutable.ImmutableSolidColorBrush(4293980400)
                });
                __xamlIlControlTheme_i2.Add((Avalonia.Styling.SetterBase) new global::Avalonia.Styling.Setter {
                    // Lets a scroll gesture pass on to an enclosing ScrollViewer once the
                    // TextBox's own scrolling can go no further.
                    Property = Avalonia.Controls.ScrollViewer.IsScrollChainingEnabledProperty,
                    Value = true
                });
                __xamlIlControlTheme_i2.Add((Avalonia.Styling.SetterBase) new global::Avalonia.Styling.Setter {
                    // The adorner content is deferred. Build_2 runs with the context captured here
                    // and returns a new Border each time it is called, so no single adorner visual
                    // is shared between controls.
                    Property = Avalonia.Controls.Control.FocusAdornerProperty,
                    Value = new Avalonia.Markup.Xaml.Templates.FocusAdornerTemplate {
                        Content = global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<global::Avalonia.Controls.Control>((nint)(delegate*<global::System.IServiceProvider, object>)&Build_2, (global::System.IServiceProvider)__xamlIlContext)
                    }
                });
                var __xamlIlControlTheme_i3 = __xamlIlControlTheme_i2;
                var __xamlIlStyle_i4 = new global::Avalonia.Styling.Style {
                    // Nesting(null) matches the control this theme is applied to. Adding the
                    // ":pointerover" pseudo-class limits the style to while the pointer is over
                    // it.
                    Selector = global::Avalonia.Styling.Selectors.Class(global::Avalonia.Styling.Selectors.Nesting(null), ":pointerover")
                };
                __xamlIlStyle_i4.Add((Avalonia.Styling.SetterBase) new global::Avalonia.Styling.Setter {
                    Property = Avalonia.Controls.Primitives.TemplatedControl.ForegroundProperty,
                    Value = new Avalonia.Media.Immutable.ImmutableSolidColorBrush(4293980400)
                });
                var __xamlIlStyle_i5 = new global::Avalonia.Styling.Style {
                    // Read the selector from the inside out: the themed control, then into its
                    // template, then a Border named PART_BorderElement. It only matches if the
                    // template built by Build_3 contains a Border with that name.
                    Selector = global::Avalonia.Styling.Selectors.Name(global::Avalonia.Styling.Selectors.OfType(global::Avalonia.Styling.Selectors.Template(global::Avalonia.Styling.Selectors.Nesting(null)), typeof(Avalonia.Controls.Border)), "PART_BorderElement")
                };
                __xamlIlStyle_i5.Add((Avalonia.Styling.SetterBase) new global::Avalonia.Styling.Setter {
                    Property = Avalonia.Controls.Border.BackgroundProperty,
                    Value = new Avalonia.Media.Immutable.ImmutableSolidColorBrush(4279506456)
                });
                var __xamlIlSetter_i6 = new global::Avalonia.Styling.Setter {
                    Property = Avalonia.Controls.Border.BorderBrushProperty
                };
                // A TemplateBinding makes the inner border follow the TextBox's own BorderBrush,
                // so setting BorderBrush on a TextBox still reaches the templated border in this
                // state.
                __xamlIlSetter_i6.Value = (object)new global::Avalonia.Data.TemplateBinding(Avalonia.Controls.Primitives.TemplatedControl.BorderBrushProperty).ProvideValue();
                __xamlIlStyle_i5.Add((Avalonia.Styling.SetterBase) __xamlIlSetter_i6);
                var __xamlIlSetter_i7 = new global::Avalonia.Styling.Setter {
                    Property = Avalonia.Controls.Border.BorderThicknessProperty
                };
                __xamlIlSetter_i7.Value = (object)new global::Avalonia.Data.TemplateBinding(Avalonia.Controls.Primitives.TemplatedControl.BorderThicknessProperty).ProvideValue();
                __xamlIlStyle_i5.Add((Avalonia.Styling.SetterBase) __xamlIlSetter_i7);
                // The border style is nested inside the pointer-over style, so its setters apply
                // only while the pointer-over selector matches.
                __xamlIlStyle_i4.Add((Avalonia.Styling.IStyle) __xamlIlStyle_i5);
                __xamlIlControlTheme_i3.Add((Avalonia.Styling.IStyle) __xamlIlStyle_i4);
                var __xamlIlStyle_i8 = new global::Avalonia.Styling.Style {
                    Selector = global::Avalonia.Styling.Selectors.Class(global::Avalonia.Styling.Selectors.Nesting(null), ":focus")
                };
                __xamlIlStyle_i8.Add((Avalonia.Styling.SetterBase) new global::Avalonia.Styling.Setter {
                    Property = Avalonia.Controls.Primitives.TemplatedControl.ForegroundProperty,
                    Value = new Avalonia.Media.Immutable.ImmutableSolidColorBrush(4293980400)
                });
                var __xamlIlStyle_i9 = new global::Avalonia.Styling.Style {
                    Selector = global::Avalonia.Styling.Selectors.Name(global::Avalonia.Styling.Selectors.OfType(global::Avalonia.Styling.Selectors.Template(global::Avalonia.Styling.Selectors.Nesting(null)), typeof(Avalonia.Controls.Border)), "PART_BorderElement")
                };
                __xamlIlStyle_i9.Add((Avalonia.Styling.SetterBase) new global::Avalonia.Styling.Setter {
                    // Unlike the resting and pointer-over states, the focused state gives the
                    // inner border a different background value.
                    Property = Avalonia.Controls.Border.BackgroundProperty,
                    Value = new Avalonia.Media.Immutable.ImmutableSolidColorBrush(4279309076)
                });
                var __xamlIlSetter_i10 = new global::Avalonia.Styling.Setter {
                    Property = Avalonia.Controls.Border.BorderBrushProperty
                };
                __xamlIlSetter_i10.Value = (object)new global::Avalonia.Data.TemplateBinding(Avalonia.Controls.Primitives.TemplatedControl.BorderBrushProperty).ProvideValue();
                __xamlIlStyle_i9.Add((Avalonia.Styling.SetterBase) __xamlIlSetter_i10);
                var __xamlIlSetter_i11 = new global::Avalonia.Styling.Setter {
                    Property = Avalonia.Controls.Border.BorderThicknessProperty
                };
                __xamlIlSetter_i11.Value = (object)new global::Avalonia.Data.TemplateBinding(Avalonia.Controls.Primitives.TemplatedControl.BorderThicknessProperty).ProvideValue();
                __xamlIlStyle_i9.Add((Avalonia.Styling.SetterBase) __xamlIlSetter_i11);
                __xamlIlStyle_i8.Add((Avalonia.Styling.IStyle) __xamlIlStyle_i9);
                __xamlIlControlTheme_i3.Add((Avalonia.Styling.IStyle) __xamlIlStyle_i8);
                var __xamlIlStyle_i12 = new global::Avalonia.Styling.Style {
                    // Here the ":disabled" class is on the themed control before the template
                    // step. The style is added straight to the theme rather than nested under a
                    // state style.
                    Selector = global::Avalonia.Styling.Selectors.Name(global::Avalonia.Styling.Selectors.OfType(global::Avalonia.Styling.Selectors.Template(global::Avalonia.Styling.Selectors.Class(global::Avalonia.Styling.Selectors.Nesting(null), ":disabled")), typeof(Avalonia.Controls.Border)), "PART_BorderElement")
                };
                __xamlIlStyle_i12.Add((Avalonia.Styling.SetterBase) new global::Avalonia.Styling.Setter {
                    Property = Avalonia.Controls.Border.BackgroundProperty,
                    Value = new Avalonia.Media.Immutable.ImmutableSolidColorBrush(4283124555)
                });
                __xamlIlControlTheme_i3.Add((Avalonia.Styling.IStyle) __xamlIlStyle_i12);
                var __xamlIlStyle_i13 = new global::Avalonia.Styling.Style {
                    Selector = global::Avalonia.Styling.Selectors.Class(global::Avalonia.Styling.Selectors.Nesting(null), ":disabled")
                };
                __xamlIlStyle_i13.Add((Avalonia.Styling.SetterBase) new global::Avalonia.Styling.Setter {
                    // The disabled style changes the text foreground of the control itself,
                    // separately from the border background set just above.
                    Property = Avalonia.Controls.Documents.TextElement.ForegroundProperty,
                    Value = new Avalonia.Media.Immutable.ImmutableSolidColorBrush(4279900698)
                });
                __xamlIlControlTheme_i3.Add((Avalonia.Styling.IStyle) __xamlIlStyle_i13);
                // Building the Template setter needs an exact order. Push the setter, push the
                // template, give the template its deferred content, pop the template, set it as
                // the setter's value, pop the setter, then add the setter to the theme.
                var __xamlIlSetter_i16_1 = new global::Avalonia.Styling.Setter();
                var __xamlIlSetter_i16 = __xamlIlSetter_i16_1;
                __xamlIlContext.PushParent(__xamlIlSetter_i16);
                __xamlIlSetter_i16.Property = Avalonia.Controls.Primitives.TemplatedControl.TemplateProperty;
                var __xamlIlSetter_i14 = __xamlIlSetter_i16;
                var __xamlIlControlTemplate_i15 = new Avalonia.Markup.Xaml.Templates.ControlTemplate();
                var __xamlIlControlTemplate_i = __xamlIlControlTemplate_i15;
                __xamlIlContext.PushParent(__xamlIlControlTemplate_i);
                // The template's visual tree is produced by Build_3 when the factory runs, using
                // the context passed here. While that context is handed over, the theme, the
                // setter and the template are all on its parent stack.
                __xamlIlControlTemplate_i.Content = global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<global::Avalonia.Controls.Control>((nint)(delegate*<global::System.IServiceProvider, object>)&Build_3, (global::System.IServiceProvider)__xamlIlContext);
                __xamlIlContext.PopParent();
                __xamlIlSetter_i14.Value = __xamlIlControlTemplate_i15;
                __xamlIlContext.PopParent();
                __xamlIlControlTheme_i2.Add((Avalonia.Styling.SetterBase) __xamlIlSetter_i16_1);
                __xamlIlContext.PopParent();
                // Returns the first alias, which is the same theme object that every addition
                // above went to.
                return __xamlIlControlTheme_i1;
            }
            /// <summary>
            /// Each builder creates its own context through this method rather than sharing one, so
            /// there is no state carried between builds.
            /// </summary>
            public static XamlIlContext.Context<global::Avalonia.Controls.ResourceDictionary> CreateContext(global::System.IServiceProvider param)
            {
                var __xamlIlParent = param;
                // The namespace info and the avares URI give the context what it needs to resolve
                // type names and relative resource paths in the TextBox.axaml source.
                var __xamlIlContext = new XamlIlContext.Context<global::Avalonia.Controls.ResourceDictionary>(__xamlIlParent, new object[] { CompiledThemes.TextBoxNamespaceInfo.Singleton }, "avares://mireTro-Installer/Ui/Styles/TextBox.axaml");
                // With a null provider, or one with no IRootObjectProvider, the context is
                // returned without a RootObject.
                if (__xamlIlParent is not null)
                {
                    var __xamlIlRootObjectProvider = __xamlIlParent.GetService(typeof(global::Avalonia.Markup.Xaml.IRootObjectProvider));
                    if (__xamlIlRootObjectProvider is not null)
                    {
                        // The variable is reused to hold the root object itself. The cast that
                        // follows throws InvalidCastException if that root is not a
                        // ResourceDictionary.
                        __xamlIlRootObjectProvider = ((global::Avalonia.Markup.Xaml.IRootObjectProvider)__xamlIlRootObjectProvider).RootObject;
                        __xamlIlContext.RootObject = (global::Avalonia.Controls.ResourceDictionary)__xamlIlRootObjectProvider;
                    }
                }
                return __xamlIlContext;
            }
            /// <summary>
            /// Builds the focus adorner shown around a focused TextBox. The Border is registered as
            /// the context's IntermediateRoot before its properties are set. The BeginInit/EndInit
            /// pair brackets those property assignments, so EndInit must stay after the last of
            /// them.
            /// </summary>
            public static object Build_2(global::System.IServiceProvider param)
            {
                var __xamlIlSp0 = param;
                var __xamlIlContext = CreateContext(__xamlIlSp0);
                __xamlIlContext.IntermediateRoot = new global::Avalonia.Controls.Border();
                var __xamlIlBorder_i15 = (global::Avalonia.Controls.Border)__xamlIlContext.IntermediateRoot;
                ((global::System.ComponentModel.ISupportInitialize)__xamlIlBorder_i15).BeginInit();
                __xamlIlBorder_i15.BorderBrush = (Avalonia.Media.IBrush) new Avalonia.Media.Immutable.ImmutableSolidColorBrush(4294967295);
                // The outline is 2 units thick, against the theme's 1-unit border. Its corner
                // radius of 3 matches the theme's CornerRadius, so the outline follows the
                // TextBox's rounded corners.
                __xamlIlBorder_i15.BorderThickness = new Avalonia.Thickness(2, 2, 2, 2);
                __xamlIlBorder_i15.CornerRadius = new Avalonia.CornerRadius(3, 3, 3, 3);
                ((global::System.ComponentModel.ISupportInitialize)__xamlIlBorder_i15).EndInit();
                return __xamlIlBorder_i15;
            }
        }
    }
}
