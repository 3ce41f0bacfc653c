/*
 * Fills Avalonia resource dictionaries with control themes and plain values for the app's styles.
 * Each Populate method sets up a XAML context rooted at the given dictionary, adds its entries,
 * and then completes the context's name scope. Most entries are added deferred, as a builder
 * function pointer plus the context, so the object is made only when its key is first resolved.
 * Each matching Factory method wraps this by populating a brand new dictionary. XamlClosure_6
 * holds the builder for the scroll viewer theme and makes its own context through CreateContext,
 * and the namespace info classes each supply one shared instance that contexts list.
 */
#pragma warning disable 1591

namespace Quamerio.Miretro.Ui.Themes
{
    public partial class XamlIlPopulate
    {
        /// <summary>
        /// Works on a dictionary the caller supplies, so it can extend one that already holds
        /// entries instead of replacing them.
        /// </summary>
        public static unsafe void PopulateToolbarButton(global::System.IServiceProvider serviceProvider, global::Avalonia.Controls.ResourceDictionary resources)
        {
            // The context carries the service provider, the namespace info array and the source
            // markup's resource path; RootObject and IntermediateRoot both point at the dictionary
            // so deferred builders resolve relative to it.
            var cont = new XamlIlContext.Context<global::Avalonia.Controls.ResourceDictionary>(serviceProvider, new object[] {ToolbarButtonNamespaceInfo.Singleton}, "avares://mireTro/Ui/Styles/ToolbarButton.axaml");
            cont.RootObject = resources;
            cont.IntermediateRoot = resources;
            var expr0 = resources;
            // Pushing here and popping after the add leaves the context's parent stack at the
            // depth it started with.
            cont.PushParent(expr0);
            #pragma warning disable 612, 618
            // The builder is passed as a raw managed function pointer cast to nint, which is why
            // the method is unsafe; the context goes with it so the later build sees this file's
            // namespaces and root.
            expr0.AddDeferred("ToolbarButton", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate* managed<global::System.IServiceProvider, object>)&XamlClosure_15.Build_1, cont));
            #pragma warning restore 612, 618
            cont.PopParent();
            // The name scope is attached only when the root is a StyledElement, but it is
            // completed in either case, marking that no more names will be registered in it.
            if ((object)expr0 is global::Avalonia.StyledElement styled)
            {
                global::Avalonia.Controls.NameScope.SetNameScope(styled, cont.AvaloniaNameScope);
            }
            cont.AvaloniaNameScope.Complete();
        }

        /// <summary>
        /// Makes a fresh empty dictionary on every call, so each caller gets its own set of
        /// deferred entries rather than a shared one.
        /// </summary>
        public static global::Avalonia.Controls.ResourceDictionary PopulateToolbarButtonFactory(global::System.IServiceProvider serviceProvider)
        {
            var resources = new global::Avalonia.Controls.ResourceDictionary();
            PopulateToolbarButton(serviceProvider, resources);
            return resources;
        }

        /// <summary>
        /// Same steps as PopulateToolbarButton, but with this file's namespace info and resource
        /// path.
        /// </summary>
        public static unsafe void PopulateMessagesAreaScrollViewer(global::System.IServiceProvider serviceProvider, global::Avalonia.Controls.ResourceDictionary resources)
        {
            var cont = new XamlIlContext.Context<global::Avalonia.Controls.ResourceDictionary>(serviceProvider, new object[] {MessagesAreaScrollViewerNamespaceInfo.Singleton}, "avares://mireTro/Ui/MessagesArea/MessagesAreaScrollViewer.axaml");
            cont.RootObject = resources;
            cont.IntermediateRoot = resources;
            var expr0 = resources;
            cont.PushParent(expr0);
            #pragma warning disable 612, 618
            // Resolving this key runs XamlClosure_6.Build_1, which returns a ControlTheme for
            // ScrollViewer with its own template.
            expr0.AddDeferred("MessagesAreaScrollViewer", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate* managed<global::System.IServiceProvider, object>)&XamlClosure_6.Build_1, cont));
            #pragma warning restore 612, 618
            cont.PopParent();
            if ((object)expr0 is global::Avalonia.StyledElement styled)
            {
                global::Avalonia.Controls.NameScope.SetNameScope(styled, cont.AvaloniaNameScope);
            }
            cont.AvaloniaNameScope.Complete();
        }

        public static global::Avalonia.Controls.ResourceDictionary PopulateMessagesAreaScrollViewerFactory(global::System.IServiceProvider serviceProvider)
        {
            var resources = new global::Avalonia.Controls.ResourceDictionary();
            PopulateMessagesAreaScrollViewer(serviceProvider, resources);
            return resources;
        }

        /// <summary>
        /// Mixes plain values and deferred themes in one dictionary, reserving room for all of them
        /// before adding any.
        /// </summary>
        public static unsafe void PopulateScrollBarResources(global::System.IServiceProvider serviceProvider, global::Avalonia.Controls.ResourceDictionary resources)
        {
            var cont = new XamlIlContext.Context<global::Avalonia.Controls.ResourceDictionary>(serviceProvider, new object[] {ScrollBarResourcesNamespaceInfo.Singleton}, "avares://mireTro/Ui/Styles/ScrollBarResources.axaml");
            cont.RootObject = resources;
            cont.IntermediateRoot = resources;
            var expr0 = resources;
            cont.PushParent(expr0);
            #pragma warning disable 612, 618
            var property0 = expr0 as global::Avalonia.Controls.ResourceDictionary;
            if (property0 != null)
            {
                // Count + 8 matches the eight adds below, four values and four deferred themes;
                // with 3 entries already present, capacity is raised to at least 11, so the adds
                // need not regrow the storage.
                property0.EnsureCapacity(property0.Count + 8);
            }
            // The sizes are boxed as double, so a consumer reading them must unbox them as double;
            // unboxing to int would throw.
            expr0.Add("ScrollBarVerticalThumbWidth", (object) (8d));
            expr0.Add("ScrollBarVerticalThumbMinHeight", (object) (30d));
            expr0.Add("ScrollBarHorizontalThumbHeight", (object) (8d));
            expr0.Add("ScrollBarHorizontalThumbMinWidth", (object) (30d));
            // Builder indices run 1, 3, 5, 7 on XamlClosure_12, one builder method per key in this
            // file.
            expr0.AddDeferred("FluentScrollBarThumb", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate* managed<global::System.IServiceProvider, object>)&XamlClosure_12.Build_1, cont));
            expr0.AddDeferred("FluentScrollBarPageButton", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate* managed<global::System.IServiceProvider, object>)&XamlClosure_12.Build_3, cont));
            expr0.AddDeferred("FluentScrollBarLineButton", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate* managed<global::System.IServiceProvider, object>)&XamlClosure_12.Build_5, cont));
            // Keyed by the ScrollBar Type instead of a string, which is how Avalonia looks up the
            // default theme for a control type when none is named.
            expr0.AddDeferred((object)typeof(global::Avalonia.Controls.Primitives.ScrollBar), global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate* managed<global::System.IServiceProvider, object>)&XamlClosure_12.Build_7, cont));
            #pragma warning restore 612, 618
            cont.PopParent();
            if ((object)expr0 is global::Avalonia.StyledElement styled)
            {
                global::Avalonia.Controls.NameScope.SetNameScope(styled, cont.AvaloniaNameScope);
            }
            cont.AvaloniaNameScope.Complete();
        }

        public static global::Avalonia.Controls.ResourceDictionary PopulateScrollBarResourcesFactory(global::System.IServiceProvider serviceProvider)
        {
            var resources = new global::Avalonia.Controls.ResourceDictionary();
            PopulateScrollBarResources(serviceProvider, resources);
            return resources;
        }

        public static unsafe void PopulateButtons(global::System.IServiceProvider serviceProvider, global::Avalonia.Controls.ResourceDictionary resources)
        {
            // Same context setup as the other populate methods, with the namespace info and
            // resource path of the buttons markup.
            var cont = new XamlIlContext.Context<global::Avalonia.Controls.ResourceDictionary>(serviceProvider, new object[] {ButtonsNamespaceInfo.Singleton}, "avares://mireTro/Ui/Styles/Buttons.axaml");
            cont.RootObject = resources;
            cont.IntermediateRoot = resources;
            #pragma warning disable 612, 618
            var expr0 = resources;
            cont.PushParent(expr0);
            var property0 = expr0 as global::Avalonia.Controls.ResourceDictionary;
            if (property0 != null)
            {
                // Four entries follow, one per button variant. As in the other populate methods,
                // the dictionary is pushed as parent on the context, so the deferred button themes
                // can resolve sibling resources when they are built.
                property0.EnsureCapacity(property0.Count + 4);
            }
            // Each variant key maps to its own builder on XamlClosure_9, at indices 1, 4, 7 and
            // 10.
            expr0.AddDeferred("Gray", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate* managed<global::System.IServiceProvider, object>)&XamlClosure_9.Build_1, cont));
            expr0.AddDeferred("Blue", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate* managed<global::System.IServiceProvider, object>)&XamlClosure_9.Build_4, cont));
            expr0.AddDeferred("Dark", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate* managed<global::System.IServiceProvider, object>)&XamlClosure_9.Build_7, cont));
            expr0.AddDeferred("Standard", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate* managed<global::System.IServiceProvider, object>)&XamlClosure_9.Build_10, cont));
            #pragma warning restore 612, 618
            cont.PopParent();
            if ((object)expr0 is global::Avalonia.StyledElement styled)
            {
                global::Avalonia.Controls.NameScope.SetNameScope(styled, cont.AvaloniaNameScope);
            }
            cont.AvaloniaNameScope.Complete();
        }

        /// <summary>
        /// Returns a new dictionary each call, so two callers never share built button themes.
        /// </summary>
        public static global::Avalonia.Controls.ResourceDictionary PopulateButtonsFactory(global::System.IServiceProvider serviceProvider)
        {
            var resources = new global::Avalonia.Controls.ResourceDictionary();
            PopulateButtons(serviceProvider, resources);
            return resources;
        }

        /// <summary>
        /// Follows the same push, reserve, add, pop order as PopulateScrollBarResources, with four
        /// deferred entries and no plain values.
        /// </summary>
        public static unsafe void PopulateTextBox(global::System.IServiceProvider serviceProvider, global::Avalonia.Controls.ResourceDictionary resources)
        {
            var cont = new XamlIlContext.Context<global::Avalonia.Controls.ResourceDictionary>(serviceProvider, new object[] {TextBoxNamespaceInfo.Singleton}, "avares://mireTro/Ui/Styles/TextBox.axaml");
            cont.RootObject = resources;
            cont.IntermediateRoot = resources;
            var expr0 = resources;
            cont.PushParent(expr0);
            #pragma warning disable 612, 618
            var property0 = expr0 as global::Avalonia.Controls.ResourceDictionary;
            if (property0 != null)
            {
                // Count + 4 matches the four deferred adds below; starting from an empty
                // dictionary the capacity becomes at least 4.
                property0.EnsureCapacity(property0.Count + 4);
            }
            // Builder indices run 1, 3, 5, 7 on XamlClosure_14, one per key.
            expr0.AddDeferred("CustomTextBox", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate* managed<global::System.IServiceProvider, object>)&XamlClosure_14.Build_1, cont));
            expr0.AddDeferred("FlatButtonSpinner", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate* managed<global::System.IServiceProvider, object>)&XamlClosure_14.Build_3, cont));
            expr0.AddDeferred("NumericLight", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate* managed<global::System.IServiceProvider, object>)&XamlClosure_14.Build_5, cont));
            expr0.AddDeferred("TypeCodeSearch", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate* managed<global::System.IServiceProvider, object>)&XamlClosure_14.Build_7, cont));
            #pragma warning restore 612, 618
            cont.PopParent();
            if ((object)expr0 is global::Avalonia.StyledElement styled)
            {
                global::Avalonia.Controls.NameScope.SetNameScope(styled, cont.AvaloniaNameScope);
            }
            cont.AvaloniaNameScope.Complete();
        }

        public static global::Avalonia.Controls.ResourceDictionary PopulateTextBoxFactory(global::System.IServiceProvider serviceProvider)
        {
            var resources = new global::Avalonia.Controls.ResourceDictionary();
            PopulateTextBox(serviceProvider, resources);
            return resources;
        }

        /// <summary>
        /// Adds a single deferred entry, keyed by a string rather than the CheckBox type.
        /// </summary>
        public static unsafe void PopulateCheckBox(global::System.IServiceProvider serviceProvider, global::Avalonia.Controls.ResourceDictionary resources)
        {
            var cont = new XamlIlContext.Context<global::Avalonia.Controls.ResourceDictionary>(serviceProvider, new object[] {CheckBoxNamespaceInfo.Singleton}, "avares://mireTro/Ui/Styles/CheckBox.axaml");
            cont.RootObject = resources;
            cont.IntermediateRoot = resources;
            #pragma warning disable 612, 618
            // Adds straight onto resources, without pushing the dictionary as parent or reserving
            // capacity first.
            resources.AddDeferred("CheckBox", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate* managed<global::System.IServiceProvider, object>)&XamlClosure_10.Build_1, cont));
            #pragma warning restore 612, 618
            // As in the other methods, the scope is completed even when it is not attached to
            // anything.
            if ((object)resources is global::Avalonia.StyledElement styled)
            {
                global::Avalonia.Controls.NameScope.SetNameScope(styled, cont.AvaloniaNameScope);
            }
            cont.AvaloniaNameScope.Complete();
        }

        /// <summary>
        /// Like the other factories, returns a fresh dictionary whose only entry is the deferred
        /// checkbox theme.
        /// </summary>
        public static global::Avalonia.Controls.ResourceDictionary PopulateCheckBoxFactory(global::System.IServiceProvider serviceProvider)
        {
            var resources = new global::Avalonia.Controls.ResourceDictionary();
            PopulateCheckBox(serviceProvider, resources);
            return resources;
        }

        internal partial class XmlNamespaceInfo1 : global::Avalonia.Markup.Xaml.XamlIl.Runtime.IAvaloniaXamlIlXmlNamespaceInfoProvider
        {
            /// <summary>
            /// Created once when the type initializes and shared by every context that lists it;
            /// the field is public, static and assignable, so replacing it would change what later
            /// contexts receive.
            /// </summary>
            public static global::Avalonia.Markup.Xaml.XamlIl.Runtime.IAvaloniaXamlIlXmlNamespaceInfoProvider Singleton = new XmlNamespaceInfo1();
        }

        internal partial class XmlNamespaceInfo2 : global::Avalonia.Markup.Xaml.XamlIl.Runtime.IAvaloniaXamlIlXmlNamespaceInfoProvider
        {
            public static global::Avalonia.Markup.Xaml.XamlIl.Runtime.IAvaloniaXamlIlXmlNamespaceInfoProvider Singleton = new XmlNamespaceInfo2();
        }

        internal partial class XmlNamespaceInfo3 : global::Avalonia.Markup.Xaml.XamlIl.Runtime.IAvaloniaXamlIlXmlNamespaceInfoProvider
        {
            public static global::Avalonia.Markup.Xaml.XamlIl.Runtime.IAvaloniaXamlIlXmlNamespaceInfoProvider Singleton = new XmlNamespaceInfo3();
        }

        internal partial class XmlNamespaceInfo4 : global::Avalonia.Markup.Xaml.XamlIl.Runtime.IAvaloniaXamlIlXmlNamespaceInfoProvider
        {
            public static global::Avalonia.Markup.Xaml.XamlIl.Runtime.IAvaloniaXamlIlXmlNamespaceInfoProvider Singleton = new XmlNamespaceInfo4();
        }

        internal partial class XmlNamespaceInfo5 : global::Avalonia.Markup.Xaml.XamlIl.Runtime.IAvaloniaXamlIlXmlNamespaceInfoProvider
        {
            public static global::Avalonia.Markup.Xaml.XamlIl.Runtime.IAvaloniaXamlIlXmlNamespaceInfoProvider Singleton = new XmlNamespaceInfo5();
        }

        internal partial class XmlNamespaceInfo6 : global::Avalonia.Markup.Xaml.XamlIl.Runtime.IAvaloniaXamlIlXmlNamespaceInfoProvider
        {
            public static global::Avalonia.Markup.Xaml.XamlIl.Runtime.IAvaloniaXamlIlXmlNamespaceInfoProvider Singleton = new XmlNamespaceInfo6();
        }

        internal partial class XmlNamespaceInfo7 : global::Avalonia.Markup.Xaml.XamlIl.Runtime.IAvaloniaXamlIlXmlNamespaceInfoProvider
        {
            public static global::Avalonia.Markup.Xaml.XamlIl.Runtime.IAvaloniaXamlIlXmlNamespaceInfoProvider Singleton = new XmlNamespaceInfo7();
        }

        internal partial class MessagesAreaScrollViewerNamespaceInfo : global::Avalonia.Markup.Xaml.XamlIl.Runtime.IAvaloniaXamlIlXmlNamespaceInfoProvider
        {
            /// <summary>
            /// The instance placed in the context by both PopulateMessagesAreaScrollViewer and
            /// CreateContext, so the deferred build sees the same namespace info as the populate
            /// step did.
            /// </summary>
            public static global::Avalonia.Markup.Xaml.XamlIl.Runtime.IAvaloniaXamlIlXmlNamespaceInfoProvider Singleton = new MessagesAreaScrollViewerNamespaceInfo();
        }

        private partial class XamlClosure_6
        {
            /// <summary>
            /// Builds the scroll viewer theme on demand: a ControlTheme targeting ScrollViewer with
            /// one setter whose value is a ControlTemplate, each object nested inside the one
            /// before.
            /// </summary>
            public static unsafe object Build_1(global::System.IServiceProvider param0tmp)
            {
                // The context comes from the service provider handed in at resolve time, not from
                // a context object kept by this class.
                var cont = CreateContext(param0tmp);
                var expr1 = new global::Avalonia.Styling.ControlTheme();
                // The theme stays on the parent stack while its setter is built, and is popped
                // just before being returned.
                cont.PushParent(expr1);
                #pragma warning disable 612, 618
                // Only controls of type ScrollViewer, or themes based on it, can use this theme.
                expr1.TargetType = typeof(global::Avalonia.Controls.ScrollViewer);
                #pragma warning restore 612, 618
                {
                    var item2temp = expr1;
                    var expr2 = new global::Avalonia.Styling.Setter();
                    cont.PushParent(expr2);
                    #pragma warning disable 612, 618
                    // The one setter targets the Template property, so a ScrollViewer with this
                    // theme gets the ControlTemplate built below.
                    expr2.Property = global::Avalonia.Controls.Primitives.TemplatedControl.TemplateProperty;
                    #pragma warning restore 612, 618
                    {
                        var valuetemp = expr2;
                        var expr3 = new global::Avalonia.Markup.Xaml.Templates.ControlTemplate();
                        cont.PushParent(expr3);
                        #pragma warning disable 612, 618
                        // The template's content is itself deferred over Build_2, so its visual
                        // tree is made only when the template is applied, not when the theme is
                        // built.
                        expr3.Content = global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<global::Avalonia.Controls.Control>((nint)(delegate* managed<global::System.IServiceProvider, object>)&Build_2, cont);
                        #pragma warning restore 612, 618
                        // Popped before the template is assigned to the setter, so the parent
                        // stack mirrors the nesting: theme, then setter, then template.
                        cont.PopParent();
                        #pragma warning disable 612, 618
                        valuetemp.Value = expr3;
                        #pragma warning restore 612, 618
                    }
                    cont.PopParent();
                    #pragma warning disable 612, 618
                    // The setter joins the theme only after its value is set, so the theme never
                    // holds a setter without a value.
                    item2temp.Add(expr2);
                    #pragma warning restore 612, 618
                }
                cont.PopParent();
                // Three pushes and three pops pair up, leaving the context's stack empty when the
                // theme is returned.
                return expr1;
            }

            /// <summary>
            /// Makes a context with the same namespace info and resource path as
            /// PopulateMessagesAreaScrollViewer, then copies the root object from the provider when
            /// one is offered.
            /// </summary>
            public static XamlIlContext.Context<global::Avalonia.Controls.ResourceDictionary> CreateContext(global::System.IServiceProvider root)
            {
                var cont = new XamlIlContext.Context<global::Avalonia.Controls.ResourceDictionary>(root, new object[] {MessagesAreaScrollViewerNamespaceInfo.Singleton}, "avares://mireTro/Ui/MessagesArea/MessagesAreaScrollViewer.axaml");
                object root0;
                // With a null provider, or one that offers no IRootObjectProvider, RootObject is
                // left unset and the context is still returned.
                if (root != null && ((root0 = root.GetService(typeof(global::Avalonia.Markup.Xaml.IRootObjectProvider))) != null))
                {
                    var root1 = (global::Avalonia.Markup.Xaml.IRootObjectProvider)root0;
                    var rootObject = root1.RootObject;
                    // The explicit cast throws InvalidCastException if the provider's root object
                    // is not a ResourceDictionary.
                    cont.RootObject = (global::Avalonia.Controls.ResourceDictionary)rootObject;
                }
                return cont;
            }
        }
    }
}
