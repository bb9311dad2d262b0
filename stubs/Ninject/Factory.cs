// Stand-in for Ninject.Extensions.Factory (not served here): ToFactory binds an interface to a proxy (Castle
// DynamicProxy) whose methods resolve their return type with the name and constructor arguments that the
// instance provider takes from the call.
using System;
using System.Linq;
using System.Reflection;
using Castle.DynamicProxy;
using Ninject.Modules;
using Ninject.Parameters;

namespace Ninject.Extensions.Factory
{
    public interface IInstanceProvider
    {
        object GetInstance(IKernel kernel, MethodInfo methodInfo, object[] arguments);
    }

    public class StandardInstanceProvider : IInstanceProvider
    {
        public object GetInstance(IKernel kernel, MethodInfo methodInfo, object[] arguments)
        {
            return kernel.Get(methodInfo.ReturnType, GetName(methodInfo, arguments), GetConstructorArguments(methodInfo, arguments));
        }

        protected virtual string GetName(MethodInfo methodInfo, object[] arguments)
        {
            // This stub always returns null, so every factory method resolves its return type
            // without a name. Ninject's StandardInstanceProvider instead uses the method name
            // after a leading "Get" as the binding name.
            return null;
        }

        protected virtual IConstructorArgument[] GetConstructorArguments(MethodInfo methodInfo, object[] arguments)
        {
            return methodInfo.GetParameters().Select((p, i) => (IConstructorArgument)new ConstructorArgument(p.Name, arguments[i])).ToArray();
        }
    }

    public static class FactoryExtensions
    {
        private static readonly ProxyGenerator Generator = new ProxyGenerator();

        public static BindingBuilder<T> ToFactory<T>(this BindingBuilder<T> builder, Func<IInstanceProvider> instanceProvider)
        {
            builder.Binding.Factory = kernel => Generator.CreateInterfaceProxyWithoutTarget(typeof(T), new FactoryInterceptor(kernel, instanceProvider()));
            return builder;
        }

        private class FactoryInterceptor : IInterceptor
        {
            private readonly IKernel _kernel;
            private readonly IInstanceProvider _instanceProvider;

            public FactoryInterceptor(IKernel kernel, IInstanceProvider instanceProvider)
            {
                _kernel = kernel;
                _instanceProvider = instanceProvider;
            }

            public void Intercept(IInvocation invocation)
            {
                invocation.ReturnValue = _instanceProvider.GetInstance(_kernel, invocation.Method, invocation.Arguments);
            }
        }
    }
}
