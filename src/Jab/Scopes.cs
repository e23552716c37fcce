using System;
using System.Runtime.CompilerServices;
using System.CodeDom.Compiler;

#nullable enable

namespace Jab
{
    /// <summary>
    /// This attribute is used to tell Jab about your service provider. Currently t can only be used on class
    /// declaration statements.
    /// <para/>
    /// It is used together with service declaration attributes like <see cref="SingletonAttribute"/>, <see cref="TransientAttribute"/>, or
    /// <see cref="ScopedAttribute"/>.
    /// <para/>
    /// Example:
    /// <code>
    /// [ServiceProvider]
    /// [Singleton(typeof(IService), typeof(Service))]
    /// [Singleton(typeof(Logger))]
    /// [Transient(typeof(Client))]
    /// public partial class MyServiceProvider
    /// {
    /// }
    /// </code>
    /// </summary>
    /// <remarks>
    /// While this attribute can generally be used in all incremental compilers, we currently only have
    /// support for Visual Studio 2019 16.9 and above, i.e. Roslyn 3.8.0 and above.
    /// Due to a bug in Roslyn, previously generated types will not be updated on changes. As a workaround,
    /// changes in the service declarations will always trigger an error first (e.g. "Service xyz already registered")
    /// and after clearing this error will then update all references. So in such a case just clear all errors
    /// and you are good to go.
    /// </remarks>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    [GeneratedCode("Jab", null)]
    internal class ServiceProviderAttribute : Attribute
    {
        public Type[]? RootServices { get; set; }
    }
    
    /// <summary>
    /// This attribute is used to tell Jab about a module. These modules can later imported
    /// in your `ServiceProvider` or in other modules.
    /// <para/>
    /// Using modules is useful when you want to provide an organizational structure to your services.
    /// For example:
    /// <code>
    /// [ServiceProviderModule]
    /// [Transient(typeof(Client))]
    /// public partial class ClientModule { }
    ///
    /// [ServiceProviderModule]
    /// [Transient(typeof(Client))]
    /// public partial class ServerModule { }
    /// </code>
    /// </summary>
    /// <remarks>
    /// While this attribute can generally be used in all incremental compilers, we currently only have
    /// support for Visual Studio 2019 16.9 and above, i.e. Roslyn 3.8.0 and above.
    /// Due to a bug in Roslyn, previously generated types will not be updated on changes. As a workaround,
    /// changes in the service declarations will always trigger an error first (e.g. "Service xyz already registered")
    /// and after clearing this error will then update all references. So in such a case just clear all errors
    /// and you are good to go.
    /// </remarks>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, AllowMultiple = false, Inherited = true)]
    [GeneratedCode("Jab", null)]
    internal class ServiceProviderModuleAttribute : Attribute
    {
    }
    
    /// <summary>
    /// Use this attribute to import another `ServiceProvider` (or "ServiceProviderModule") to
    /// your `ServiceProvider` or to another "ServiceProviderModule".
    /// <para/>
    /// Using modules together with <see cref="ImportAttribute"/> is useful when you want to provide
    /// an organizational structure to your services. For example:
    /// <code>
    /// [ServiceProviderModule]
    /// [Import(typeof(IUnmanaged))]
    /// [Transient(typeof(Client))]
    /// public partial class ClientModule { }
    ///
    /// [ServiceProviderModule]
    /// [Transient(typeof(Client))]
    /// public partial class ServerModule { }
    ///
    /// [ServiceProvider]
    /// [Import(typeof(ClientModule))]
    /// [Import(typeof(ServerModule))]
    /// public partial class CompleteModuleProvider { }
    /// </code>
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, AllowMultiple = true, Inherited = true)]
    [GeneratedCode("Jab", null)]
    internal class ImportAttribute : Attribute
    {
        public Type ModuleType { get; }

        public ImportAttribute(Type moduleType)
        {
            ModuleType = moduleType;
        }
    }
    
    /// <summary>
    /// This attributes denotes an singleton service declaration within a `ServiceProvider` or
    /// a `ServiceProviderModule`
    /// <para/>
    /// Example:
    /// <code>
    /// [ServiceProvider]
    /// [Singleton(typeof(IService), typeof(Service))]
    /// [Singleton(typeof(Logger))]
    /// public partial class MyServiceProvider
    /// {
    /// }
    /// </code>
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, AllowMultiple = true, Inherited = true)]
    [GeneratedCode("Jab", null)]
    internal class SingletonAttribute : Attribute
    {
        public Type ServiceType { get; }
        public string? Name { get; set; }
        public Type? ImplementationType { get; }
        public string? Instance { get; set; }

        [Obsolete("Use the parameterless constructor instead")]
        public string? Factory { get; set; }

        public SingletonAttribute(Type serviceType)
        {
            ServiceType = serviceType;
        }

        public SingletonAttribute(Type serviceType, Type implementationType)
        {
            ServiceType = serviceType;
            ImplementationType = implementationType;
        }
    }
    
    /// <summary>
    /// This attributes denotes an transient service declaration within a `ServiceProvider` or
    /// a `ServiceProviderModule`
    /// <para/>
    /// Example:
    /// <code>
    /// [ServiceProvider]
    /// [Transient(typeof(IService), typeof(Service))]
    /// [Transient(typeof(Logger))]
    /// public partial class MyServiceProvider
    /// {
    /// }
    /// </code>
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, AllowMultiple = true, Inherited = true)]
    [GeneratedCode("Jab", null)]
    internal class TransientAttribute : Attribute
    {
        public Type ServiceType { get; }
        public string? Name { get; set; }
        public Type? ImplementationType { get; }

        [Obsolete("Use the parameterless constructor instead")]
        public string? Factory { get; set; }

        public TransientAttribute(Type serviceType)
        {
            ServiceType = serviceType;
        }

        public TransientAttribute(Type serviceType, Type implementationType)
        {
            ServiceType = serviceType;
            ImplementationType = implementationType;
        }
    }
    
    /// <summary>
    /// This attributes denotes an scoped<sup>*</sup> service declaration within a `ServiceProvider` or
    /// a `ServiceProviderModule`
    /// <para/>
    /// Example:
    /// <code>
    /// [ServiceProvider]
    /// [Scoped(typeof(IService), typeof(Service))]
    /// [Scoped(typeof(Logger))]
    /// public partial class MyServiceProvider
    /// {
    /// }
    /// </code>
    /// <para/>
    /// <sup>*</sup> That is right now all scopes in Jab are handled as singleton, since there is only one root
    /// lifetime.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, AllowMultiple = true, Inherited = true)]
    [GeneratedCode("Jab", null)]
    internal class ScopedAttribute : Attribute
    {
        public Type ServiceType { get; }
        public string? Name { get; set; }
        public Type? ImplementationType { get; }

        [Obsolete("Use the parameterless constructor instead")]
        public string? Factory { get; set; }

        public ScopedAttribute(Type serviceType)
        {
            ServiceType = serviceType;
        }

        public ScopedAttribute(Type serviceType, Type implementationType)
        {
            ServiceType = serviceType;
            ImplementationType = implementationType;
        }
    }
    
    /// <summary>
    /// Use it on a constructor parameter inside a service to resolve the specific service identified by its name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false, Inherited = true)]
    [GeneratedCode("Jab", null)]
    internal class FromNamedServicesAttribute : Attribute
    {
        public string Name { get; set; }

        public FromNamedServicesAttribute(string name)
        {
            Name = name;
        }
    }
}

namespace Jab
{
    [GeneratedCode("Jab", null)]
    internal static class JabHelpers
    {
        public static InvalidOperationException CreateServiceNotFoundException<T>(string? name = null)
        {
            return CreateServiceNotFoundException(typeof(T), name);
        }

        public static InvalidOperationException CreateServiceNotFoundException(Type type, string? name = null)
        {
            return new InvalidOperationException(name is not null
                ? $"Service with type {type} and name {name} not registered"
                : $"Service with type {type} not registered");
        }
    }
}
