using System.CodeDom.Compiler;

namespace Jab
{
    [GeneratedCode("Jab", null)]
    public interface IServiceProvider<T>
    {
        T GetService();
    }
}
