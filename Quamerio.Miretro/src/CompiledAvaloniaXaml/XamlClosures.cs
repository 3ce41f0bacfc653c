// The theme builders XamlIlPopulate and CompiledStyles hand to their deferred entries and that no file held.
// Gray, Blue and Dark are the installer's buttons (its Buttons.axaml, compiled into CompiledThemes); Standard is
// its white button (CheckBoxThemeBuilder.cs). The others derive from the Fluent theme with the
// colours of the views that use them.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using static Quamerio.Miretro.Ui.Themes.XamlIlHelpers;

namespace Quamerio.Miretro.Ui.Themes
{
    public partial class XamlIlPopulate
    {
        /// <summary>Buttons.axaml: the four button themes.</summary>
        private partial class XamlClosure_9
        {
            /// <summary>"Gray": the secondary action of a dialog.</summary>
            public static object Build_1(IServiceProvider serviceProvider) => FilledButton(0xFF6C757D, 0xFF5C636A, 0xFF4C5257, 2);

            /// <summary>"Blue": the primary action of a dialog.</summary>
            public static object Build_4(IServiceProvider serviceProvider) => FilledButton(0xFF0164AD, 0xFF015593, 0xFF014679, 3);

            /// <summary>"Dark": a bordered button for dark backgrounds.</summary>
            public static object Build_7(IServiceProvider serviceProvider) => BorderedButton(0xFFFFFFFF, 0xFF323232, 0xFF646464,
                new Thickness(10, 5, 10, 5), 23, 14, focus: (0xFF768390, 2), pointerOver: (null, null), pressed: (0xFF141414, null), disabled: (0xFF646464, null, null));

            /// <summary>"Standard": the white button of the settings window.</summary>
            public static object Build_10(IServiceProvider serviceProvider) => BorderedButton(0xFF000000, 0xFFFFFFFF, 0xFFBABABA,
                new Thickness(5, 3, 5, 3), 25, 13, focus: (0xFF768390, 1), pointerOver: (0xFFE0EEF9, 0xFF006BBE),
                pressed: (0xFFCCE4F7, 0xFF006BBE), disabled: (0xFFBABABA, 0xFFF9F9F9, 0xFFDCDCDC), aliasedText: true);

            /// <summary>
            /// A button whose presenter paints the fill over a shadowed, rounded border; the
            /// states change the fill, and a disabled button fades its content.
            /// </summary>
            private static ControlTheme FilledButton(uint background, uint pointerOver, uint pressed, double focusThickness)
            {
                // The theme has no BasedOn, so the whole look of a Gray or Blue button comes from
                // the setters and styles added here. The two differ only in their three fills and
                // the focus ring's thickness.
                var theme = new ControlTheme(typeof(Button));
                // This is the resting fill. The presenter binds its Background to it, so the state
                // styles added later change the presenter's fill and leave this value alone.
                theme.Add(new Setter(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(background)));
                theme.Add(new Setter(TemplatedControl.ForegroundProperty, Brushes.White));
                // The template binds neither border property, so the transparent brush and zero
                // thickness draw nothing inside it.
                theme.Add(new Setter(TemplatedControl.BorderBrushProperty, Brushes.Transparent));
                theme.Add(new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0)));
                // The outer border's shadow reaches past the button's bounds, offset 3,3 with a
                // blur of 10. With clipping on, that part would be cut off at the button's edge.
                theme.Add(new Setter(Visual.ClipToBoundsProperty, false));
                theme.Add(new Setter(Layoutable.MinHeightProperty, 30d));
                theme.Add(new Setter(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Center));
                theme.Add(new Setter(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Center));
                // The template binds the outer border's radius and the presenter's radius to this
                // value, so fill and shadow round alike. The focus ring below hard-codes 3, so a
                // button given another CornerRadius gets a ring with different corners.
                theme.Add(new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(3)));
                theme.Add(new Setter(TemplatedControl.FontSizeProperty, 16d));
                // A fresh white border is built each time focus is shown. Its thickness is the
                // caller's focusThickness: 2 for Gray, 3 for Blue.
                theme.Add(new Setter(Control.FocusAdornerProperty, new FuncTemplate<Control>(() => new Border
                {
                    BorderBrush = Brushes.White,
                    BorderThickness = new Thickness(focusThickness),
                    CornerRadius = new CornerRadius(3)
                })));
                // The templated control passed as the first argument is ignored; every link from
                // the template to the button goes through template bindings on the parts.
                theme.Add(new Setter(TemplatedControl.TemplateProperty, new FuncControlTemplate((_, scope) =>
                {
                    // Presenter names the presenter, registers it in this template's scope and
                    // binds it to the button's fill, corners, padding, content and alignment.
                    var presenter = Presenter(scope);
                    // Padding 0 lets the presenter fill the border. The shadow string reads as x
                    // offset, y offset, blur, spread, colour, so the shadow falls 3 right and 3
                    // down with a soft edge.
                    var border = new Border
                    {
                        Name = "PART_MainBorder",
                        Padding = new Thickness(0),
                        BoxShadow = BoxShadows.Parse("3 3 10 0 #4D000000"),
                        Child = presenter
                    };
                    // Registering under the same Name puts the border in the template's name scope
                    // beside PART_ContentPresenter.
                    scope.Register(border.Name, border);
                    // The border's radius must follow the button's, or the shadow would keep
                    // square corners under the rounded fill.
                    TemplateBind(border, Border.CornerRadiusProperty, TemplatedControl.CornerRadiusProperty);
                    return border;
                })));
                // Both border colours are null, so BrushOrOwn binds the presenter's border brush
                // back to the button's Transparent one. Only the fill and the cursor change on
                // hover and press.
                AddPresenterStyles(theme, (pointerOver, null), (pressed, null));
                // Only the presenter, which paints the fill and the content, drops to 20% opacity.
                // The shadow belongs to the outer border, so it stays at full strength.
                theme.Add(new Style(x => x.Nesting().Class(":disabled").Template().OfType<ContentPresenter>())
                {
                    Setters = { new Setter(Visual.OpacityProperty, 0.2d) }
                });
                return theme;
            }

            /// <summary>
            /// A button whose presenter alone paints fill, border and content. A state colour left
            /// null binds back to the button's own brush, so only the cursor changes there.
            /// </summary>
            internal static ControlTheme BorderedButton(uint foreground, uint background, uint borderBrush, Thickness padding,
                double minHeight, double fontSize, (uint Brush, double Thickness) focus, (uint? Background, uint? Border) pointerOver,
                (uint? Background, uint? Border) pressed, (uint Foreground, uint? Background, uint? Border) disabled,
                bool aliasedText = false)
            {
                // As with FilledButton there is no BasedOn, so all of the button's look comes from
                // the arguments passed in here.
                var theme = new ControlTheme(typeof(Button));
                theme.Add(new Setter(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Center));
                theme.Add(new Setter(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Center));
                // Presenter binds its padding to this, giving space between the border and the
                // content. Dark and the toolbar use 10,5; Standard uses 5,3.
                theme.Add(new Setter(TemplatedControl.PaddingProperty, padding));
                // Both the fill and the border are rounded to 4 through the presenter. The focus
                // ring sets no radius, so it keeps square corners.
                theme.Add(new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(4)));
                theme.Add(new Setter(TemplatedControl.ForegroundProperty, new ImmutableSolidColorBrush(foreground)));
                theme.Add(new Setter(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(background)));
                theme.Add(new Setter(TemplatedControl.BorderBrushProperty, new ImmutableSolidColorBrush(borderBrush)));
                theme.Add(new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(1)));
                // With both set to null at the theme's level, a state colour takes effect at once.
                // The button is also drawn without any transform unless a stronger value sets one.
                theme.Add(new Setter(Avalonia.Animation.Animatable.TransitionsProperty, null));
                theme.Add(new Setter(Visual.RenderTransformProperty, null));
                // The callers pass 23 for Dark, 25 for Standard and 30 for the toolbar button.
                theme.Add(new Setter(Layoutable.MinHeightProperty, minHeight));
                theme.Add(new Setter(TemplatedControl.FontSizeProperty, fontSize));
                // Margin 0 puts the ring on the button's bounds. Brush and thickness come from the
                // focus tuple: Standard passes (0xFF768390, 1), so its ring is one pixel thick.
                theme.Add(new Setter(Control.FocusAdornerProperty, new FuncTemplate<Control>(() => new Border
                {
                    BorderBrush = new ImmutableSolidColorBrush(focus.Brush),
                    BorderThickness = new Thickness(focus.Thickness),
                    Margin = new Thickness(0)
                })));
                // The presenter is the template's only root, so it alone draws fill, border and
                // content.
                theme.Add(new Setter(TemplatedControl.TemplateProperty, new FuncControlTemplate((_, scope) =>
                {
                    var presenter = Presenter(scope);
                    // Only this template binds the border brush and thickness, which is why
                    // bordered buttons show a one-pixel border and filled ones show none.
                    TemplateBind(presenter, ContentPresenter.BorderBrushProperty, TemplatedControl.BorderBrushProperty);
                    TemplateBind(presenter, ContentPresenter.BorderThicknessProperty, TemplatedControl.BorderThicknessProperty);
                    // With access keys recognized, string content goes through access-key
                    // handling, so an underscore in a caption can mark its key.
                    presenter.SetValue(ContentPresenter.RecognizesAccessKeyProperty, true, BindingPriority.Template);
                    // Only Standard passes true. RenderOptions on the presenter turns off text
                    // antialiasing for it and for what it contains.
                    if (aliasedText)
                        RenderOptions.SetTextRenderingMode(presenter, TextRenderingMode.Alias);
                    return presenter;
                })));
                // The Dark button passes pointerOver (null, null). Both brushes then bind back to
                // the button's own, so hovering only switches the cursor. Its pressed (0xFF141414,
                // null) darkens the fill and leaves the border alone.
                AddPresenterStyles(theme, pointerOver, pressed);
                // The disabled foreground is always a fixed colour; fill and border are optional.
                // Dark passes (0xFF646464, null, null) and so greys the text only. Standard sets
                // all three.
                theme.Add(new Style(x => x.Nesting().Class(":disabled").Template().OfType<ContentPresenter>())
                {
                    Setters =
                    {
                        new Setter(ContentPresenter.ForegroundProperty, new ImmutableSolidColorBrush(disabled.Foreground)),
                        new Setter(ContentPresenter.BackgroundProperty, BrushOrOwn(disabled.Background, TemplatedControl.BackgroundProperty)),
                        new Setter(ContentPresenter.BorderBrushProperty, BrushOrOwn(disabled.Border, TemplatedControl.BorderBrushProperty))
                    }
                });
                return theme;
            }

            /// <summary>
            /// The content presenter of a button template, bound to the button's content, fill,
            /// corners, padding and alignment.
            /// </summary>
            private static ContentPresenter Presenter(INameScope scope)
            {
                // A content control looks for the presenter named PART_ContentPresenter to host
                // its content, so this name must stay.
                var presenter = new ContentPresenter { Name = "PART_ContentPresenter" };
                // A part that is not registered in the scope cannot be found by name from the
                // template's owner.
                scope.Register(presenter.Name, presenter);
                // Each of these is a one-way template binding, so the theme's setters and any
                // class styles on the button reach the presenter without a style targeting the
                // presenter itself.
                TemplateBind(presenter, ContentPresenter.BackgroundProperty, TemplatedControl.BackgroundProperty);
                TemplateBind(presenter, ContentPresenter.CornerRadiusProperty, TemplatedControl.CornerRadiusProperty);
                TemplateBind(presenter, ContentPresenter.PaddingProperty, TemplatedControl.PaddingProperty);
                TemplateBind(presenter, ContentPresenter.ContentProperty, ContentControl.ContentProperty);
                TemplateBind(presenter, ContentPresenter.ContentTemplateProperty, ContentControl.ContentTemplateProperty);
                TemplateBind(presenter, ContentPresenter.HorizontalContentAlignmentProperty, ContentControl.HorizontalContentAlignmentProperty);
                TemplateBind(presenter, ContentPresenter.VerticalContentAlignmentProperty, ContentControl.VerticalContentAlignmentProperty);
                return presenter;
            }

            /// <summary>
            /// Adds one base style for the presenter, then a pointer-over style and a pressed
            /// style. Each of the two state styles sets a hand cursor and the caller's colours, or
            /// falls back to the button's own brushes.
            /// </summary>
            private static void AddPresenterStyles(ControlTheme theme, (uint? Background, uint? Border) pointerOver, (uint? Background, uint? Border) pressed)
            {
                // Forwarding the button's foreground keeps the content's text colour in step with
                // the button's at rest and in every state.
                theme.Add(new Style(x => x.Nesting().Template().OfType<ContentPresenter>())
                {
                    Setters =
                    {
                        new Setter(ContentPresenter.ForegroundProperty, new TemplateBinding(TemplatedControl.ForegroundProperty)),
                        new Setter(ContentPresenter.HorizontalContentAlignmentProperty, HorizontalAlignment.Center),
                        new Setter(ContentPresenter.VerticalContentAlignmentProperty, VerticalAlignment.Center)
                    }
                });
                // Pressed is added after pointer-over. A pressed button is usually also under the
                // pointer, so the pressed setters take effect while both pseudo-classes apply.
                foreach (var (state, colours) in new[] { (":pointerover", pointerOver), (":pressed", pressed) })
                {
                    // The lambda captures the deconstructed loop variable, which is fresh each
                    // time round. Each selector therefore keeps its own pseudo-class rather than
                    // both ending on ":pressed".
                    theme.Add(new Style(x => x.Nesting().Class(state).Template().OfType<ContentPresenter>())
                    {
                        Setters =
                        {
                            new Setter(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand)),
                            new Setter(ContentPresenter.BackgroundProperty, BrushOrOwn(colours.Background, TemplatedControl.BackgroundProperty)),
                            new Setter(ContentPresenter.BorderBrushProperty, BrushOrOwn(colours.Border, TemplatedControl.BorderBrushProperty))
                        }
                    });
                }
            }

            /// <summary>
            /// Given 0xFF3C3C3C, this returns a solid brush of that colour. Given null, it returns
            /// a template binding to the button's own brush, so that state shows whatever fill or
            /// border the button already has.
            /// </summary>
            private static object BrushOrOwn(uint? colour, AvaloniaProperty own) =>
                colour is { } argb ? new ImmutableSolidColorBrush(argb) : new TemplateBinding(own);
        }

        /// <summary>ToolbarButton.axaml: the main window's toolbar buttons.</summary>
        private partial class XamlClosure_15
        {
            /// <summary>
            /// The dark bordered button on the toolbar; class "blue" marks the connected state and
            /// "green" an active transponder mode.
            /// </summary>
            public static object Build_1(IServiceProvider serviceProvider)
            {
                // These are Dark's arguments, except that the least height is 30 and the font is
                // 13. Pointer-over also lightens the fill to 0xFF3C3C3C instead of leaving it
                // unchanged.
                var theme = XamlClosure_9.BorderedButton(0xFFFFFFFF, 0xFF323232, 0xFF646464, new Thickness(10, 5, 10, 5), 30, 13,
                    focus: (0xFF768390, 2), pointerOver: (0xFF3C3C3C, null), pressed: (0xFF141414, null), disabled: (0xFF646464, null, null));
                // The u suffix types each colour as uint, so the array's tuples deconstruct to the
                // uint the brush constructor takes.
                foreach (var (state, colour) in new[] { ("blue", 0xFF0164ADu), ("green", 0xFF28A745u) })
                {
                    // A plain class with no colon is a style class set in Classes, not a
                    // pseudo-class. The style sets the button's own fill and border, which the
                    // presenter binds to, so the class colour shows at rest. Hover and press still
                    // paint their fixed fills over it.
                    theme.Add(new Style(x => x.Nesting().Class(state))
                    {
                        Setters =
                        {
                            new Setter(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(colour)),
                            new Setter(TemplatedControl.BorderBrushProperty, new ImmutableSolidColorBrush(colour))
                        }
                    });
                }
                return theme;
            }
        }

        /// <summary>TextBox.axaml: the light text box, number box and spinner themes.</summary>
        private partial class XamlClosure_14
        {
            /// <summary>"CustomTextBox": a text box on a white dialog.</summary>
            public static object Build_1(IServiceProvider serviceProvider) => Light(typeof(TextBox), "PART_BorderElement");

            /// <summary>"FlatButtonSpinner": a spinner without its own border.</summary>
            public static object Build_3(IServiceProvider serviceProvider)
            {
                // The Fluent spinner stays the base; only its border and fill are taken away.
                var theme = new ControlTheme(typeof(ButtonSpinner)) { BasedOn = FluentTheme(typeof(ButtonSpinner)) };
                theme.Add(new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0)));
                theme.Add(new Setter(TemplatedControl.BackgroundProperty, Brushes.Transparent));
                return theme;
            }

            /// <summary>"NumericLight": a number box on the white settings window.</summary>
            public static object Build_5(IServiceProvider serviceProvider) => Light(typeof(NumericUpDown), null);

            /// <summary>"TypeCodeSearch": the type code box, looking as the other text boxes.</summary>
            public static object Build_7(IServiceProvider serviceProvider) => Light(typeof(TextBox), "PART_BorderElement");

            /// <summary>
            /// The Fluent theme of a control in dark text on white with a grey border, which turns
            /// blue while the pointer is over it or it has focus.
            /// </summary>
            private static ControlTheme Light(Type targetType, string? borderPart)
            {
                // FluentTheme is called as the theme is built and throws KeyNotFoundException when
                // no Fluent theme exists for the type. The Fluent theme must therefore already be
                // in the application's styles before this runs.
                var theme = new ControlTheme(targetType) { BasedOn = FluentTheme(targetType) };
                theme.Add(new Setter(TemplatedControl.ForegroundProperty, new ImmutableSolidColorBrush(0xFF333333)));
                theme.Add(new Setter(TemplatedControl.BackgroundProperty, Brushes.White));
                theme.Add(new Setter(TemplatedControl.BorderBrushProperty, new ImmutableSolidColorBrush(0xFFBABFC4)));
                theme.Add(new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(1)));
                theme.Add(new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(3)));
                // This gives each light box the same least height of 25, whatever the base theme
                // sets.
                theme.Add(new Setter(Layoutable.MinHeightProperty, 25d));
                // NumericLight passes no part name, so the number box gets no state styles here
                // and keeps whatever its base theme does on hover and focus.
                if (borderPart is null)
                    return theme;
                // The pointer-over style and the focus style are identical, so either state alone
                // turns the border blue.
                foreach (var state in new[] { ":pointerover", ":focus" })
                {
                    // The outer style sets the resting text colour again while the state holds.
                    // The nested style reaches into the template for the border of the given name.
                    theme.Add(new Style(x => x.Nesting().Class(state))
                    {
                        Setters = { new Setter(TemplatedControl.ForegroundProperty, new ImmutableSolidColorBrush(0xFF333333)) },
                        Children =
                        {
                            new Style(x => x.Nesting().Template().OfType<Border>().Name(borderPart))
                            {
                                // The named border stays white and turns blue only while
                                // pointer-over or focus applies to the box.
                                Setters =
                                {
                                    new Setter(Border.BackgroundProperty, Brushes.White),
                                    new Setter(Border.BorderBrushProperty, new ImmutableSolidColorBrush(0xFF0164AD))
                                }
                            }
                        }
                    });
                }
                return theme;
            }
        }

        /// <summary>CheckBox.axaml: the check box of the connect dialog.</summary>
        private partial class XamlClosure_10
        {
            /// <summary>"CheckBox": dark text, as the dialog's labels, beside the Fluent box.</summary>
            public static object Build_1(IServiceProvider serviceProvider)
            {
                var theme = new ControlTheme(typeof(CheckBox)) { BasedOn = FluentTheme(typeof(CheckBox)) };
                theme.Add(new Setter(TemplatedControl.ForegroundProperty, new ImmutableSolidColorBrush(0xFF333333)));
                // Only the template part named PART_ContentPresenter gets the binding, so the
                // label text takes the box's dark foreground.
                theme.Add(new Style(x => x.Nesting().Template().OfType<ContentPresenter>().Name("PART_ContentPresenter"))
                {
                    Setters = { new Setter(ContentPresenter.ForegroundProperty, new TemplateBinding(TemplatedControl.ForegroundProperty)) }
                });
                return theme;
            }
        }

        /// <summary>ScrollBarResources.axaml: the scroll bar and its parts.</summary>
        private partial class XamlClosure_12
        {
            /// <summary>"FluentScrollBarThumb".</summary>
            public static object Build_1(IServiceProvider serviceProvider) =>
                new ControlTheme(typeof(Thumb)) { BasedOn = FluentTheme("FluentScrollBarThumb") };

            /// <summary>"FluentScrollBarPageButton".</summary>
            public static object Build_3(IServiceProvider serviceProvider) =>
                new ControlTheme(typeof(RepeatButton)) { BasedOn = FluentTheme("FluentScrollBarPageButton") };

            /// <summary>"FluentScrollBarLineButton".</summary>
            public static object Build_5(IServiceProvider serviceProvider) =>
                new ControlTheme(typeof(RepeatButton)) { BasedOn = FluentTheme("FluentScrollBarLineButton") };

            /// <summary>
            /// Every ScrollBar: the Fluent bar whose thumb takes its width and least length from the
            /// ScrollBar*Thumb* resources beside it.
            /// </summary>
            public static object Build_7(IServiceProvider serviceProvider)
            {
                // The Fluent bar stays the base; only the thumb's sizes are overridden, separately
                // for vertical and horizontal bars.
                var theme = new ControlTheme(typeof(ScrollBar)) { BasedOn = FluentTheme(typeof(ScrollBar)) };
                // A dynamic resource is looked up where the thumb sits, so the sizes can be
                // changed in resources without touching this theme.
                theme.Add(new Style(x => x.Nesting().Class(":vertical").Template().OfType<Thumb>())
                {
                    Setters =
                    {
                        new Setter(Layoutable.WidthProperty, new DynamicResourceExtension("ScrollBarVerticalThumbWidth")),
                        new Setter(Layoutable.MinHeightProperty, new DynamicResourceExtension("ScrollBarVerticalThumbMinHeight"))
                    }
                });
                // This is the horizontal twin: the fixed size is the height and the least size is
                // the width.
                theme.Add(new Style(x => x.Nesting().Class(":horizontal").Template().OfType<Thumb>())
                {
                    Setters =
                    {
                        new Setter(Layoutable.HeightProperty, new DynamicResourceExtension("ScrollBarHorizontalThumbHeight")),
                        new Setter(Layoutable.MinWidthProperty, new DynamicResourceExtension("ScrollBarHorizontalThumbMinWidth"))
                    }
                });
                return theme;
            }
        }

        partial class XamlClosure_6
        {
            /// <summary>
            /// The messages area's scroll viewer: the content under both scroll bars, which the
            /// viewer finds by their part names.
            /// </summary>
            public static object Build_2(IServiceProvider param)
            {
                // The parts below are registered in this scope so the scroll viewer can find them
                // by name.
                var scope = CreateContext(param).AvaloniaNameScope;
                // ScrollContentPresenter derives from ContentPresenter, so it takes the
                // ContentPresenter property bindings.
                var presenter = new ScrollContentPresenter { Name = "PART_ContentPresenter" };
                TemplateBind(presenter, ContentPresenter.BackgroundProperty, TemplatedControl.BackgroundProperty);
                TemplateBind(presenter, ContentPresenter.PaddingProperty, TemplatedControl.PaddingProperty);
                // The grid is "*,Auto" both ways. The content spans all four cells, so it runs
                // under the bars and does not end at their edge.
                Grid.SetRowSpan(presenter, 2);
                Grid.SetColumnSpan(presenter, 2);
                var horizontal = new ScrollBar { Name = "PART_HorizontalScrollBar", Orientation = Orientation.Horizontal };
                // The horizontal bar sits in the bottom row and the first column; the vertical bar
                // sits in the second column and the top row. The bottom-right cell holds only
                // content.
                Grid.SetRow(horizontal, 1);
                var vertical = new ScrollBar { Name = "PART_VerticalScrollBar", Orientation = Orientation.Vertical };
                Grid.SetColumn(vertical, 1);
                var grid = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                    RowDefinitions = new RowDefinitions("*,Auto"),
                    Children = { presenter, horizontal, vertical }
                };
                // Name is set on each part above, so the null-forgiving operator holds.
                foreach (var part in new Control[] { presenter, horizontal, vertical })
                    scope.Register(part.Name!, part);
                return grid;
            }
        }
    }

    public partial class CompiledStyles
    {
        /// <summary>ScrollViewerStyles.axaml: the thin scroll bars' thumb transforms.</summary>
        private partial class XamlClosure_13
        {
            /// <summary>"VerticalSmallScrollThumbScaleTransform": the collapsed vertical thumb.</summary>
            public static object Build_1(IServiceProvider serviceProvider) => new ScaleTransform(0.25, 1);

            /// <summary>"HorizontalSmallScrollThumbScaleTransform": the collapsed horizontal thumb.</summary>
            public static object Build_2(IServiceProvider serviceProvider) => new ScaleTransform(1, 0.25);
        }

        /// <summary>ComboBox.axaml: the "Light" combo box's template.</summary>
        private partial class XamlClosure_11
        {
            /// <summary>
            /// The box with the selected item and the drop-down glyph, and the popup listing the
            /// items. The style's selectors reach the "Background" border and the
            /// "SelectionDisplay" content by these names.
            /// </summary>
            public static object Build_1(IServiceProvider param)
            {
                // Each template part built below is registered in this context's name scope.
                var scope = new XamlIlContext.Context<Styles>(param, new object[] { ComboBoxNamespaceInfo.Singleton }, "avares://mireTro/Ui/Styles/ComboBox.axaml").AvaloniaNameScope;
                // Spanning both columns puts the fill and the border behind the glyph's column as
                // well as the content.
                var background = new Border { Name = "Background" };
                TemplateBind(background, Border.BackgroundProperty, TemplatedControl.BackgroundProperty);
                TemplateBind(background, Border.BorderBrushProperty, TemplatedControl.BorderBrushProperty);
                TemplateBind(background, Border.BorderThicknessProperty, TemplatedControl.BorderThicknessProperty);
                TemplateBind(background, Border.CornerRadiusProperty, TemplatedControl.CornerRadiusProperty);
                Grid.SetColumnSpan(background, 2);

                // The placeholder's margin follows the box's padding, so its text lines up with a
                // selected item's text.
                var placeholder = new TextBlock { Name = "PlaceholderTextBlock", VerticalAlignment = VerticalAlignment.Center };
                TemplateBind(placeholder, TextBlock.TextProperty, ComboBox.PlaceholderTextProperty);
                TemplateBind(placeholder, TextBlock.ForegroundProperty, ComboBox.PlaceholderForegroundProperty);
                TemplateBind(placeholder, Layoutable.MarginProperty, TemplatedControl.PaddingProperty);
                // With nothing selected, SelectedItem is null, IsNull gives true and the
                // placeholder shows. Once an item is selected it hides.
                placeholder.Bind(Visual.IsVisibleProperty, (IBinding)new TemplateBinding(SelectingItemsControl.SelectedItemProperty) { Converter = ObjectConverters.IsNull });

                // The selected item is shown through the list's item template, so it looks as it
                // does in the drop-down.
                var selection = new ContentControl { Name = "SelectionDisplay" };
                TemplateBind(selection, ContentControl.ContentProperty, ComboBox.SelectionBoxItemProperty);
                TemplateBind(selection, ContentControl.ContentTemplateProperty, ItemsControl.ItemTemplateProperty);
                TemplateBind(selection, Layoutable.MarginProperty, TemplatedControl.PaddingProperty);
                TemplateBind(selection, ContentControl.HorizontalContentAlignmentProperty, ContentControl.HorizontalContentAlignmentProperty);
                TemplateBind(selection, ContentControl.VerticalContentAlignmentProperty, ContentControl.VerticalContentAlignmentProperty);

                // The path runs from 0,0 down to 5,5 and back up to 10,0: a chevron 10 wide and 5
                // tall. Hit testing is off, so clicks on it reach the combo box.
                var glyph = new Avalonia.Controls.Shapes.Path
                {
                    Name = "DropDownGlyph",
                    Data = Geometry.Parse("M0,0 L5,5 L10,0"),
                    Stroke = new ImmutableSolidColorBrush(0xFF333333),
                    StrokeThickness = 1.5,
                    IsHitTestVisible = false,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                };
                Grid.SetColumn(glyph, 1);

                // The items presenter sits inside the popup and is not a child of the grid, yet it
                // is registered in the scope like the others.
                var items = new ItemsPresenter { Name = "PART_ItemsPresenter" };
                TemplateBind(items, ItemsPresenter.ItemsPanelProperty, ItemsControl.ItemsPanelProperty);
                var list = new ScrollViewer { Content = items };
                // Both scroll-bar visibilities are attached properties read from the combo box, so
                // setting them on it governs the list.
                TemplateBind(list, ScrollViewer.HorizontalScrollBarVisibilityProperty, ScrollViewer.HorizontalScrollBarVisibilityProperty);
                TemplateBind(list, ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollViewer.VerticalScrollBarVisibilityProperty);
                // The popup is placed against the background border. Light dismiss closes it when
                // a click lands outside.
                var popup = new Popup
                {
                    Name = "PART_Popup",
                    PlacementTarget = background,
                    IsLightDismissEnabled = true,
                    InheritsTransform = true,
                    Child = new Border
                    {
                        Background = Brushes.White,
                        BorderBrush = new ImmutableSolidColorBrush(0xFFBABFC4),
                        BorderThickness = new Thickness(1),
                        Child = list
                    }
                };
                // Being two-way, the binding opens the popup when IsDropDownOpen turns true. A
                // light-dismiss close writes false back to the combo box.
                popup.Bind(Popup.IsOpenProperty, (IBinding)new TemplateBinding(ComboBox.IsDropDownOpenProperty) { Mode = BindingMode.TwoWay });
                TemplateBind(popup, Layoutable.MaxHeightProperty, ComboBox.MaxDropDownHeightProperty);
                // The binding reads the combo box's current Bounds.Width, so the list is never
                // narrower than the box.
                popup.Bind(Layoutable.MinWidthProperty, (IBinding)new Binding("Bounds.Width") { RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent) });

                // The second column is fixed at 32 for the glyph. The placeholder and the
                // selection overlap in the first column, and only one of them normally has
                // anything to show.
                var grid = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("*,32"),
                    Children = { background, placeholder, selection, glyph, popup }
                };
                foreach (var part in new Control[] { background, placeholder, selection, glyph, popup, items })
                    scope.Register(part.Name!, part);
                // Wrapping the grid in DataValidationErrors lets validation errors on the combo
                // box be shown around it.
                return new DataValidationErrors { Content = grid };
            }
        }
    }
}
