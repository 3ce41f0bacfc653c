/*
 * Builds two Button control themes in code. Each theme sets base properties, a focus adorner
 * factory and a template, then adds nested styles that restyle the templated ContentPresenter on
 * pointer-over, pressed and disabled. Build_4 gets its focus ring from Build_5 and its template
 * tree from Build_6; Build_7 gets its focus ring from Build_8 and its template from Build_9. The
 * IServiceProvider passed in is captured by the factory lambdas, so adorners and templates are
 * rebuilt from it each time the framework asks for one, not created once up front.
 */
using System;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;

namespace mireTro.Installer.Ui.Themes {
    public partial class CompiledThemes {
        private partial class XamlClosure_3 {
            /// <summary>
            /// Returns a ControlTheme typed as object, so callers must cast; styles added later in
            /// the theme win over earlier ones when several match, which is why the state styles
            /// follow the base presenter style.
            /// </summary>
            public static object Build_4(IServiceProvider serviceProvider) {
                var theme = new ControlTheme { TargetType = typeof(Button) };
                theme.Add(new Setter(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(4278281389)));
                theme.Add(new Setter(TemplatedControl.ForegroundProperty, new ImmutableSolidColorBrush(4294967295)));
                // BorderBrush here and in Build_6 uses the same brush value, so the template's own
                // default and the theme setter agree.
                theme.Add(new Setter(TemplatedControl.BorderBrushProperty, new ImmutableSolidColorBrush(16777215)));
                theme.Add(new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0.0, 0.0, 0.0, 0.0)));
                theme.Add(new Setter(Layoutable.MinHeightProperty, 30d));
                theme.Add(new Setter(Visual.ClipToBoundsProperty, false));
                theme.Add(new Setter(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Center));
                theme.Add(new Setter(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Center));
                theme.Add(new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(3.0, 3.0, 3.0, 3.0)));
                theme.Add(new Setter(TemplatedControl.FontSizeProperty, 16d));
                // A factory rather than a single Border instance, so each focused button gets its
                // own adorner control; one visual cannot sit in two places in the tree.
                theme.Add(new Setter(Control.FocusAdornerProperty, new FuncTemplate<Control>(() => (Control)Build_5(serviceProvider))));
                // The template argument is ignored; only the name scope is used so template
                // lookups can find both parts by name.
                theme.Add(new Setter(TemplatedControl.TemplateProperty, new FuncControlTemplate((_, nameScope) => {
                    var border = (Border)Build_6(serviceProvider);
                    nameScope.Register("PART_MainBorder", border);
                    // The null-forgiving operator holds because Build_6 always assigns a
                    // ContentPresenter as the border's Child before returning.
                    nameScope.Register("PART_ContentPresenter", border.Child!);
                    return border;
                })));

                // Nesting() anchors the selector on the themed Button itself, and Template()
                // reaches into its template, so this hits the ContentPresenter built by Build_6
                // rather than any presenter in the button's content.
                var presenterStyle = new Style(x => x.Nesting().Template().OfType<ContentPresenter>());
                // Re-binds Foreground on the presenter so text colour follows the button even if
                // something else set the presenter's own value.
                presenterStyle.Add(new Setter(ContentPresenter.ForegroundProperty, new TemplateBinding(TemplatedControl.ForegroundProperty)));
                presenterStyle.Add(new Setter(ContentPresenter.HorizontalContentAlignmentProperty, HorizontalAlignment.Center));
                presenterStyle.Add(new Setter(ContentPresenter.VerticalContentAlignmentProperty, VerticalAlignment.Center));
                theme.Add(presenterStyle);

                // The hover background goes on the presenter, not the button, so it covers the
                // template-bound Background from Build_6 while the button's own Background
                // property stays unchanged.
                var pointerOverStyle = new Style(x => x.Nesting().Class(":pointerover").Template().OfType<ContentPresenter>());
                pointerOverStyle.Add(new Setter(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand)));
                pointerOverStyle.Add(new Setter(ContentPresenter.BackgroundProperty, new ImmutableSolidColorBrush(4278277523)));
                theme.Add(pointerOverStyle);

                // Added after the pointer-over style, so while a button is both hovered and
                // pressed this background wins.
                var pressedStyle = new Style(x => x.Nesting().Class(":pressed").Template().OfType<ContentPresenter>());
                pressedStyle.Add(new Setter(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand)));
                pressedStyle.Add(new Setter(ContentPresenter.BackgroundProperty, new ImmutableSolidColorBrush(4278273657)));
                theme.Add(pressedStyle);

                var disabledStyle = new Style(x => x.Nesting().Class(":disabled").Template().OfType<ContentPresenter>());
                // Opacity on the presenter fades only the content area; the outer border and its
                // shadow keep full opacity.
                disabledStyle.Add(new Setter(Visual.OpacityProperty, 0.2d));
                theme.Add(disabledStyle);
                return theme;
            }

            /// <summary>
            /// Focus ring for the first theme; the 3-unit radius matches the theme's CornerRadius
            /// so the ring follows the button outline.
            /// </summary>
            public static object Build_5(IServiceProvider serviceProvider) {
                return new Border {
                    BorderBrush = new ImmutableSolidColorBrush(4294967295),
                    BorderThickness = new Thickness(3.0, 3.0, 3.0, 3.0),
                    CornerRadius = new CornerRadius(3.0, 3.0, 3.0, 3.0)
                };
            }

            /// <summary>
            /// Values set with Template priority act as template defaults, so a style or a local
            /// value on these parts can still override them.
            /// </summary>
            public static object Build_6(IServiceProvider serviceProvider) {
                var border = new Border { Name = "PART_MainBorder" };
                border.SetValue(Border.BorderThicknessProperty, new Thickness(0.0, 0.0, 0.0, 0.0), BindingPriority.Template);
                border.SetValue(Border.BorderBrushProperty, new ImmutableSolidColorBrush(16777215), BindingPriority.Template);
                border.Bind(Border.CornerRadiusProperty, new TemplateBinding(TemplatedControl.CornerRadiusProperty));
                border.SetValue(Decorator.PaddingProperty, new Thickness(0.0, 0.0, 0.0, 0.0), BindingPriority.Template);
                // BoxShadows.Parse reads the shadow from its text form each time a template is
                // built.
                border.SetValue(Border.BoxShadowProperty, BoxShadows.Parse("3 3 10 0 #4D000000"), BindingPriority.Template);

                var presenter = new ContentPresenter { Name = "PART_ContentPresenter" };
                // Child is assigned before the bindings; the presenter sits inside the border,
                // whose padding is zero, so the presenter fills it and its own Padding (bound from
                // the button) spaces the content.
                border.Child = presenter;
                presenter.Bind(ContentPresenter.PaddingProperty, new TemplateBinding(TemplatedControl.PaddingProperty));
                presenter.Bind(ContentPresenter.CornerRadiusProperty, new TemplateBinding(TemplatedControl.CornerRadiusProperty));
                presenter.Bind(ContentPresenter.BackgroundProperty, new TemplateBinding(TemplatedControl.BackgroundProperty));
                // Without this binding the button's Content would never reach the presenter and
                // the button would render empty.
                presenter.Bind(ContentPresenter.ContentProperty, new TemplateBinding(ContentControl.ContentProperty));
                presenter.Bind(ContentPresenter.HorizontalContentAlignmentProperty, new TemplateBinding(ContentControl.HorizontalContentAlignmentProperty));
                presenter.Bind(ContentPresenter.VerticalContentAlignmentProperty, new TemplateBinding(ContentControl.VerticalContentAlignmentProperty));
                return border;
            }

            /// <summary>
            /// Second Button theme; unlike Build_4 it sets Padding and a visible 1-unit border, and
            /// its template lambda registers no part names.
            /// </summary>
            public static object Build_7(IServiceProvider serviceProvider) {
                var theme = new ControlTheme { TargetType = typeof(Button) };
                theme.Add(new Setter(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Center));
                theme.Add(new Setter(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Center));
                theme.Add(new Setter(TemplatedControl.PaddingProperty, new Thickness(10.0, 5.0, 10.0, 5.0)));
                theme.Add(new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(4.0, 4.0, 4.0, 4.0)));
                theme.Add(new Setter(TemplatedControl.ForegroundProperty, new ImmutableSolidColorBrush(4294967295)));
                theme.Add(new Setter(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(4281479730)));
                theme.Add(new Setter(TemplatedControl.BorderBrushProperty, new ImmutableSolidColorBrush(4284769380)));
                theme.Add(new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(1.0, 1.0, 1.0, 1.0)));
                // Setting Transitions and RenderTransform to null replaces any values the button
                // would otherwise get from elsewhere at style priority.
                theme.Add(new Setter(Animatable.TransitionsProperty, null));
                theme.Add(new Setter(Visual.RenderTransformProperty, null));
                theme.Add(new Setter(Layoutable.MinHeightProperty, 23d));
                theme.Add(new Setter(TemplatedControl.FontSizeProperty, 14d));
                theme.Add(new Setter(Control.FocusAdornerProperty, new FuncTemplate<Control>(() => (Control)Build_8(serviceProvider))));
                theme.Add(new Setter(TemplatedControl.TemplateProperty, new FuncControlTemplate((_, nameScope) => (Control)Build_9(serviceProvider))));

                var presenterStyle = new Style(x => x.Nesting().Template().OfType<ContentPresenter>());
                presenterStyle.Add(new Setter(ContentPresenter.ForegroundProperty, new TemplateBinding(TemplatedControl.ForegroundProperty)));
                presenterStyle.Add(new Setter(ContentPresenter.HorizontalContentAlignmentProperty, HorizontalAlignment.Center));
                presenterStyle.Add(new Setter(ContentPresenter.VerticalContentAlignmentProperty, VerticalAlignment.Center));
                theme.Add(presenterStyle);

                var pointerOverStyle = new Style(x => x.Nesting().Class(":pointerover").Template().OfType<ContentPresenter>());
                pointerOverStyle.Add(new Setter(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand)));
                // Pointer-over only re-binds Background and BorderBrush to the button's own
                // values, so the hovered look stays the same as the resting look; only the cursor
                // changes.
                pointerOverStyle.Add(new Setter(ContentPresenter.BackgroundProperty, new TemplateBinding(TemplatedControl.BackgroundProperty)));
                pointerOverStyle.Add(new Setter(ContentPresenter.BorderBrushProperty, new TemplateBinding(TemplatedControl.BorderBrushProperty)));
                theme.Add(pointerOverStyle);

                var pressedStyle = new Style(x => x.Nesting().Class(":pressed").Template().OfType<ContentPresenter>());
                pressedStyle.Add(new Setter(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand)));
                // A fixed brush replaces the button background while pressed; being added after
                // the pointer-over style, it wins when both classes are set.
                pressedStyle.Add(new Setter(ContentPresenter.BackgroundProperty, new ImmutableSolidColorBrush(4279505940)));
                pressedStyle.Add(new Setter(ContentPresenter.BorderBrushProperty, new TemplateBinding(TemplatedControl.BorderBrushProperty)));
                theme.Add(pressedStyle);

                var disabledStyle = new Style(x => x.Nesting().Class(":disabled").Template().OfType<ContentPresenter>());
                // Disabled changes only the foreground brush; background and border stay bound to
                // the button's values instead of fading as in Build_4.
                disabledStyle.Add(new Setter(ContentPresenter.ForegroundProperty, new ImmutableSolidColorBrush(4284769380)));
                disabledStyle.Add(new Setter(ContentPresenter.BackgroundProperty, new TemplateBinding(TemplatedControl.BackgroundProperty)));
                disabledStyle.Add(new Setter(ContentPresenter.BorderBrushProperty, new TemplateBinding(TemplatedControl.BorderBrushProperty)));
                theme.Add(disabledStyle);
                return theme;
            }

            /// <summary>
            /// Focus ring for the second theme: a 2-unit border with zero margin, drawn as a fresh
            /// Border each time the Build_7 factory runs.
            /// </summary>
            public static object Build_8(IServiceProvider serviceProvider) {
                return new Border {
                    BorderThickness = new Thickness(2.0, 2.0, 2.0, 2.0),
                    BorderBrush = new ImmutableSolidColorBrush(4285957008),
                    Margin = new Thickness(0.0, 0.0, 0.0, 0.0)
                };
            }
        }
    }
}
