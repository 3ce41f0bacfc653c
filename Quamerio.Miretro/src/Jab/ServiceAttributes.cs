using System.CodeDom.Compiler;

namespace Jab
{
    [GeneratedCode("Jab", null)]
    [System.AttributeUsage(System.AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    internal class ServiceProviderAttribute : System.Attribute
    {
    }
}

namespace Jab
{
    [GeneratedCode("Jab", null)]
    [System.AttributeUsage(System.AttributeTargets.Interface | System.AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    internal class SingletonAttribute : System.Attribute
    {
        readonly System.Type serviceType;
        readonly System.Type implementationType;
        string factory;

        public string Factory { get => factory; set => factory = value; }

        public SingletonAttribute(System.Type serviceType) => this.serviceType = serviceType;
        public SingletonAttribute(System.Type serviceType, System.Type implementationType)
        {
            this.serviceType = serviceType;
            this.implementationType = implementationType;
        }
    }
}

namespace Jab
{
    [GeneratedCode("Jab", null)]
    [System.AttributeUsage(System.AttributeTargets.Interface | System.AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    internal class TransientAttribute : System.Attribute
    {
        readonly System.Type serviceType;
        string factory;

        public string Factory { get => factory; set => factory = value; }

        public TransientAttribute(System.Type serviceType) => this.serviceType = serviceType;
    }
}
