/*
 * Lets a factory method pick a named binding: its first argument is taken as the binding name, and
 * only the remaining arguments reach the constructor.
 */
using System.Linq;
using System.Reflection;
using Ninject.Extensions.Factory;
using Ninject.Parameters;

namespace CoreMediaBridge.ioc
{
    public class UseFirstArgumentAsNameInstanceProvider : StandardInstanceProvider
    {
        protected override string GetName(MethodInfo methodInfo, object[] arguments)
        {
            // The first argument must be a string, otherwise this cast throws
            // InvalidCastException.
            return (string)arguments[0];
        }

        protected override IConstructorArgument[] GetConstructorArguments(MethodInfo methodInfo, object[] arguments)
        {
            return base.GetConstructorArguments(methodInfo, arguments).Skip(1).ToArray();
        }
    }
}
