// The context the compiled theme builders work in, as the XAML compiler's own context. It lives
// outside the CompiledAvaloniaXaml namespace, which the XAML compiler fills with its own types.
// The client compiles this file too (Quamerio.Miretro/mireTro.csproj).
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.XamlIl.Runtime;

/// <summary>
/// The context one builder call works in, as the XAML compiler's own context: it serves the
/// root object, the stack of objects being built, the name scope, the markup extension target
/// and the base URI to the markup extensions and deferred templates it is handed to.
/// </summary>
internal static class XamlIlContext
{
    internal sealed class Context<TTarget> : IServiceProvider, IRootObjectProvider, IAvaloniaXamlIlEagerParentStackProvider,
        IProvideValueTarget, IUriContext where TTarget : class
    {
        private readonly IServiceProvider? _parent;
        private readonly object[] _staticProviders;
        private readonly List<object> _parents = [];
        private IAvaloniaXamlIlEagerParentStackProvider? _parentProvider;

        public Context(IServiceProvider? parent, object[] staticProviders, string baseUri)
        {
            _parent = parent;
            _staticProviders = staticProviders;
            BaseUri = new Uri(baseUri);
            AvaloniaNameScope = parent?.GetService(typeof(INameScope)) as INameScope ?? new NameScope();
        }

        public TTarget? RootObject { get; set; }
        public object? IntermediateRoot { get; set; }
        public INameScope AvaloniaNameScope { get; }
        public object? ProvideTargetProperty { get; set; }
        public Uri BaseUri { get; set; }

        public void PushParent(object parent) => _parents.Add(parent);
        public void PopParent() => _parents.RemoveAt(_parents.Count - 1);

        object IRootObjectProvider.RootObject => RootObject!;
        object IRootObjectProvider.IntermediateRootObject => IntermediateRoot!;
        object IProvideValueTarget.TargetObject => _parents.Count > 0 ? _parents[^1] : null!;
        object IProvideValueTarget.TargetProperty => ProvideTargetProperty!;

        public IReadOnlyList<object> DirectParentsStack => _parents;

        public IAvaloniaXamlIlEagerParentStackProvider? ParentProvider =>
            _parentProvider ??= _parent?.GetService(typeof(IAvaloniaXamlIlParentStackProvider)) is IAvaloniaXamlIlParentStackProvider p
                ? XamlIlRuntimeHelpers.AsEagerParentStackProvider(p)
                : null;

        public IEnumerable<object> Parents
        {
            get
            {
                for (var i = _parents.Count - 1; i >= 0; i--)
                    yield return _parents[i];
                if (ParentProvider is { } parentProvider)
                    foreach (var p in parentProvider.Parents)
                        yield return p;
            }
        }

        public object? GetService(Type serviceType)
        {
            if (serviceType == typeof(INameScope))
                return AvaloniaNameScope;
            if (serviceType.IsInstanceOfType(this))
                return this;
            foreach (var provider in _staticProviders)
                if (serviceType.IsInstanceOfType(provider))
                    return provider;
            return _parent?.GetService(serviceType);
        }
    }
}
