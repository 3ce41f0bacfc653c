using System;
using System.CodeDom.Compiler;

namespace Jab
{
    [GeneratedCode("Jab", null)]
    static class JabHelpers
    {
        public static InvalidOperationException CreateServiceNotFoundException<T>(string name = null) => CreateServiceNotFoundException(typeof(T), name);

        public static InvalidOperationException CreateServiceNotFoundException(Type type, string name = null) =>
            new InvalidOperationException(name is object ? $"Service with type {type} and name {name} not registered" : $"Service with type {type} not registered");
    }
}
