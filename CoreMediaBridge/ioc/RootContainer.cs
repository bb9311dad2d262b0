/*
 * Holds one process-wide Ninject kernel; Init must run first so modules in the calling assembly
 * register their bindings before Resolve is used.
 */
using System.Reflection;
using Ninject;

namespace CoreMediaBridge.ioc
{
    public static class RootContainer
    {
        private static readonly IKernel Kernel = new StandardKernel();

        public static void Init()
        {
            Kernel.Load(Assembly.GetCallingAssembly());
        }

        public static T Resolve<T>()
        {
            return Kernel.Get<T>();
        }
    }
}
