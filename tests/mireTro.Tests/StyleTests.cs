using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Media;
using Avalonia.Platform;
using Avalonia.Styling;
using Avalonia.Themes.Fluent;
using Avalonia.VisualTree;
using Quamerio.Miretro.Ui.Themes;

[assembly: AvaloniaTestApplication(typeof(mireTro.Tests.StyleTestApp))]

namespace mireTro.Tests;

/// <summary>
/// The client's application as App.Initialize sets it up: the Fluent theme, then the compiled
/// themes and styles (App.axaml and App itself join the build with the views).
/// </summary>
public class StyleTestApp : Application
{
    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<StyleTestApp>()
        .UseSkia()
        .UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false });

    public override void Initialize()
    {
        Styles.Add(new FluentTheme());
        AppStyles.Register(this);
    }
}

public class StyleTests
{
    [AvaloniaFact]
    public void ThemesTheViewsNameTemplateTheirControls()
    {
        // Each theme key a view sets, on the control it sets it on.
        var themed = new (string Key, TemplatedControl Control)[]
        {
            ("ToolbarButton", new Button { Content = "CONNECT", Classes = { "blue" } }),
            ("Gray", new Button { Content = "Cancel" }),
            ("Blue", new Button { Content = "Connect" }),
            ("Standard", new Button { Content = "OK" }),
            ("CustomTextBox", new TextBox()),
            ("NumericLight", new NumericUpDown()),
            ("CheckBox", new CheckBox { Content = "Observer" }),
        };
        var panel = new StackPanel { Height = 1000 };
        foreach (var (key, control) in themed)
        {
            Assert.True(Application.Current!.TryGetResource(key, null, out var theme), key);
            control.Theme = (ControlTheme)theme!;
            panel.Children.Add(control);
        }
        var comboBox = new ComboBox { Classes = { "Light" }, ItemsSource = new[] { "Roboto" }, SelectedIndex = 0 };
        panel.Children.Add(comboBox);
        var scrollViewer = new ScrollViewer { Content = panel };
        var window = new Window { Width = 400, Height = 300, Content = scrollViewer };

        window.Show();

        foreach (var (key, control) in themed)
            Assert.True(control.GetVisualChildren().Any(), key);
        Assert.Equal(new SolidColorBrush(0xFF0164AD).Color, ((ISolidColorBrush)themed[0].Control.Background!).Color);
        // The "Light" combo box style and its template; the thin bars of the scroll viewer style.
        Assert.Equal(140, comboBox.MaxDropDownHeight);
        Assert.Contains(comboBox.GetVisualDescendants(), c => c is Control { Name: "SelectionDisplay" });
        var thumb = scrollViewer.GetVisualDescendants().OfType<Thumb>().First(t => t.FindAncestorOfType<ScrollBar>()!.Orientation == Avalonia.Layout.Orientation.Vertical);
        Assert.Equal(8, thumb.Width);
        window.Close();
    }

    [AvaloniaFact]
    public void FontsAndIconsTheWindowsNameAreInTheClient()
    {
        var baseUri = new Uri("avares://mireTro/App.axaml");
        foreach (var (source, family) in new[] { ("/Assets/Fonts#Roboto", "Roboto"), ("/Assets/Fonts#Roboto Mono", "Roboto Mono") })
        {
            Assert.True(FontManager.Current.TryGetGlyphTypeface(new Typeface(FontFamily.Parse(source, baseUri)), out var glyphTypeface), source);
            Assert.Equal(family, glyphTypeface!.FamilyName);
        }
        using (var icon = AssetLoader.Open(new Uri(baseUri, "/Assets/Icons/AppIcon.ico")))
            Assert.NotNull(new WindowIcon(icon));
        foreach (var name in new[] { "MinimizeIcon", "CloseIcon", "SpeakerIcon", "HeadsetIcon" })
            Assert.NotNull(Avalonia.Svg.Skia.SvgSource.Load($"/Assets/Icons/{name}.svg", baseUri));
    }
}
