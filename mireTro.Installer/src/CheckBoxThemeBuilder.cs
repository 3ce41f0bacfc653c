/*
 * Builds in code an Avalonia control theme for buttons, together with the template parts the theme
 * uses. BuildButtonTheme sets default padding, corner radius, brushes, sizes, a focus adorner and
 * a control template on the button, then adds nested styles for pointer-over, pressed and disabled
 * states. For each templated button, the template calls BuildPresenterTemplate. That method gets a
 * content presenter from BuildPresenterBindings, which registers it in the template's name scope
 * and binds its visual and content properties to the button through BindToTemplatedParent.
 */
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

public partial class CheckBoxThemeBuilder
{
    private partial class ButtonThemeClosure
    {
        /// <summary>
        /// The presenter is registered in the template name scope under this name, so the button
        /// can look it up there.
        /// </summary>
        private const string ContentPresenterName = "PART_ContentPresenter";

        /// <summary>
        /// Creates a new presenter on each call and registers it in the given scope before binding,
        /// so the scope must not already hold this name. Each binding is a TemplateBinding, so the
        /// presenter follows the button's own value for background, border, corner radius, content,
        /// template, padding and content alignment.
        /// </summary>
        public static ContentPresenter BuildPresenterBindings(INameScope scope)
        {
            var presenter = new ContentPresenter { Name = ContentPresenterName };
            scope.Register(ContentPresenterName, presenter);

            BindToTemplatedParent(presenter, ContentPresenter.BackgroundProperty, TemplatedControl.BackgroundProperty);
            BindToTemplatedParent(presenter, ContentPresenter.BorderBrushProperty, TemplatedControl.BorderBrushProperty);
            BindToTemplatedParent(presenter, ContentPresenter.BorderThicknessProperty, TemplatedControl.BorderThicknessProperty);
            BindToTemplatedParent(presenter, ContentPresenter.CornerRadiusProperty, TemplatedControl.CornerRadiusProperty);
            BindToTemplatedParent(presenter, ContentPresenter.ContentProperty, ContentControl.ContentProperty);
            BindToTemplatedParent(presenter, ContentPresenter.ContentTemplateProperty, ContentControl.ContentTemplateProperty);
            BindToTemplatedParent(presenter, ContentPresenter.PaddingProperty, TemplatedControl.PaddingProperty);
            // With access key recognition on at Template priority, the presenter can treat a
            // marked character in text content as an access key.
            presenter.SetValue(ContentPresenter.RecognizesAccessKeyProperty, true, BindingPriority.Template);
            BindToTemplatedParent(presenter, ContentPresenter.HorizontalContentAlignmentProperty, ContentControl.HorizontalContentAlignmentProperty);
            BindToTemplatedParent(presenter, ContentPresenter.VerticalContentAlignmentProperty, ContentControl.VerticalContentAlignmentProperty);

            return presenter;
        }

        public static ControlTheme BuildButtonTheme()
        {
            // The theme applies only to controls whose style key is Button.
            var theme = new ControlTheme { TargetType = typeof(Button) };

            theme.Setters.Add(new Setter(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Center));
            theme.Setters.Add(new Setter(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Center));
            // Gives 5 units of padding left and right and 3 top and bottom, which the presenter
            // picks up through its Padding binding.
            theme.Setters.Add(new Setter(TemplatedControl.PaddingProperty, new Thickness(5d, 3d, 5d, 3d)));
            theme.Setters.Add(new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(4d, 4d, 4d, 4d)));
            theme.Setters.Add(new Setter(TemplatedControl.ForegroundProperty, new ImmutableSolidColorBrush(0xFF000000)));
            theme.Setters.Add(new Setter(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(0xFFFFFFFF)));
            theme.Setters.Add(new Setter(TemplatedControl.BorderBrushProperty, new ImmutableSolidColorBrush(0xFFBABABA)));
            theme.Setters.Add(new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(1d, 1d, 1d, 1d)));
            // Setting these to null leaves the button with no transitions and no render transform
            // from this theme.
            theme.Setters.Add(new Setter(Animatable.TransitionsProperty, null));
            theme.Setters.Add(new Setter(Visual.RenderTransformProperty, null));
            theme.Setters.Add(new Setter(Layoutable.MinHeightProperty, 25d));
            theme.Setters.Add(new Setter(TemplatedControl.FontSizeProperty, 13d));
            // The adorner template calls BuildBorderTemplate, so a fresh Border is built each time
            // a focus adorner is needed.
            theme.Setters.Add(new Setter(Control.FocusAdornerProperty, new FuncTemplate<Control>(BuildBorderTemplate)));
            // The template ignores the button argument and only passes the name scope, so every
            // button gets the same presenter setup.
            theme.Setters.Add(new Setter(TemplatedControl.TemplateProperty,
                new FuncControlTemplate<Button>((_, scope) => BuildPresenterTemplate(scope))));

            // Nesting() refers to the button this theme is applied to, and Template() reaches into
            // its template, so this matches the presenter built by BuildPresenterTemplate.
            var presenterStyle = new Style(x => x.Nesting().Template().OfType<ContentPresenter>());
            presenterStyle.Setters.Add(new Setter(ContentPresenter.ForegroundProperty, new TemplateBinding(TemplatedControl.ForegroundProperty)));
            presenterStyle.Setters.Add(new Setter(ContentPresenter.HorizontalContentAlignmentProperty, HorizontalAlignment.Center));
            presenterStyle.Setters.Add(new Setter(ContentPresenter.VerticalContentAlignmentProperty, VerticalAlignment.Center));
            theme.Children.Add(presenterStyle);

            // Applies while the button has the :pointerover pseudo-class, showing a hand cursor
            // and changing the presenter's background and border brushes.
            var pointerOverStyle = new Style(x => x.Nesting().Class(":pointerover").Template().OfType<ContentPresenter>());
            pointerOverStyle.Setters.Add(new Setter(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand)));
            pointerOverStyle.Setters.Add(new Setter(ContentPresenter.BackgroundProperty, new ImmutableSolidColorBrush(0xFFE0EEF9)));
            pointerOverStyle.Setters.Add(new Setter(ContentPresenter.BorderBrushProperty, new ImmutableSolidColorBrush(0xFF006BBE)));
            theme.Children.Add(pointerOverStyle);

            // Uses the same border brush as pointer-over but a different background, so a press is
            // visibly distinct from hovering.
            var pressedStyle = new Style(x => x.Nesting().Class(":pressed").Template().OfType<ContentPresenter>());
            pressedStyle.Setters.Add(new Setter(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand)));
            pressedStyle.Setters.Add(new Setter(ContentPresenter.BackgroundProperty, new ImmutableSolidColorBrush(0xFFCCE4F7)));
            pressedStyle.Setters.Add(new Setter(ContentPresenter.BorderBrushProperty, new ImmutableSolidColorBrush(0xFF006BBE)));
            theme.Children.Add(pressedStyle);

            // Only this state also changes the presenter's foreground, which greys the content as
            // well as the frame.
            var disabledStyle = new Style(x => x.Nesting().Class(":disabled").Template().OfType<ContentPresenter>());
            disabledStyle.Setters.Add(new Setter(ContentPresenter.ForegroundProperty, new ImmutableSolidColorBrush(0xFFBABABA)));
            disabledStyle.Setters.Add(new Setter(ContentPresenter.BackgroundProperty, new ImmutableSolidColorBrush(0xFFF9F9F9)));
            disabledStyle.Setters.Add(new Setter(ContentPresenter.BorderBrushProperty, new ImmutableSolidColorBrush(0xFFDCDCDC)));
            theme.Children.Add(disabledStyle);

            return theme;
        }

        /// <summary>
        /// A 1-unit border with zero margin, so the focus frame lies on the button's own bounds.
        /// </summary>
        public static Control BuildBorderTemplate()
        {
            return new Border
            {
                BorderThickness = new Thickness(1d, 1d, 1d, 1d),
                BorderBrush = new ImmutableSolidColorBrush(0xFF768390),
                Margin = new Thickness(0d, 0d, 0d, 0d)
            };
        }

        /// <summary>
        /// Alias mode turns off text antialiasing inside the presenter, which also affects any text
        /// the button displays.
        /// </summary>
        public static ContentPresenter BuildPresenterTemplate(INameScope scope)
        {
            var presenter = BuildPresenterBindings(scope);
            RenderOptions.SetTextRenderingMode(presenter, TextRenderingMode.Alias);
            return presenter;
        }

        /// <summary>
        /// Creates a separate TemplateBinding for each call, so the source property is read from
        /// whichever button the template is applied to.
        /// </summary>
        private static void BindToTemplatedParent(AvaloniaObject target, AvaloniaProperty property, AvaloniaProperty source)
        {
            BindingBase binding = new TemplateBinding(source);
            target.Bind(property, binding);
        }
    }
}
