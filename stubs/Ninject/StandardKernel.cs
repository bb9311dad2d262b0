// Stand-in for Ninject's kernel (Ninject is not served here): only the members that the Media Bridge calls.
// Constructor injection with bindings by type and by name, singleton scope, named constructor arguments matched
// to parameter names, and implicit self-binding of concrete classes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Ninject.Modules;
using Ninject.Parameters;

namespace Ninject
{
    public interface IKernel
    {
        void Load(params Assembly[] assemblies);

        void AddBinding(Binding binding);

        T Get<T>();

        object Get(Type service, string name, IEnumerable<IConstructorArgument> arguments);
    }

    public class StandardKernel : IKernel
    {
        private readonly List<Binding> _bindings = new List<Binding>();

        public void Load(params Assembly[] assemblies)
        {
            foreach (var type in assemblies.SelectMany(a => a.GetTypes()).Where(t => typeof(NinjectModule).IsAssignableFrom(t) && !t.IsAbstract))
            {
                var module = (NinjectModule)Activator.CreateInstance(type);
                module.Kernel = this;
                module.Load();
            }
        }

        public void AddBinding(Binding binding)
        {
            lock (_bindings)
            {
                _bindings.Add(binding);
            }
        }

        public T Get<T>()
        {
            return (T)Get(typeof(T), null, Enumerable.Empty<IConstructorArgument>());
        }

        public object Get(Type service, string name, IEnumerable<IConstructorArgument> arguments)
        {
            Binding binding;
            lock (_bindings)
            {
                binding = _bindings.Where(b => b.Service == service).OrderBy(b => b.Name != null).FirstOrDefault(b => name == null || b.Name == name);
            }
            if (binding == null && service.IsClass && !service.IsAbstract && name == null)
                binding = new Binding(service) { Implementation = service };
            if (binding == null)
                throw new ActivationException($"No matching binding is available for {service.FullName}{(name == null ? "" : $" named '{name}'")}.");
            return binding.Resolve(this, arguments);
        }
    }

    public class Binding
    {
        private object _instance;

        public Binding(Type service)
        {
            Service = service;
        }

        public Type Service { get; }
        public Type Implementation { get; set; }
        public string Name { get; set; }
        public bool Singleton { get; set; }
        public Func<IKernel, object> Factory { get; set; }
        public List<IConstructorArgument> Arguments { get; } = new List<IConstructorArgument>();

        internal object Resolve(IKernel kernel, IEnumerable<IConstructorArgument> arguments)
        {
            lock (this)
            {
                if (Singleton && _instance != null)
                    return _instance;
                var instance = Factory != null ? Factory(kernel) : Create(kernel, Arguments.Concat(arguments).ToList());
                if (Singleton)
                    _instance = instance;
                return instance;
            }
        }

        // The constructor with the most parameters; each takes the named argument of its name, else is resolved.
        private object Create(IKernel kernel, List<IConstructorArgument> arguments)
        {
            // The widest constructor wins outright here. Ninject's own kernel prefers a
            // constructor marked [Inject] and otherwise scores constructors by whether it can
            // resolve their parameters.
            var constructor = Implementation.GetConstructors().OrderByDescending(c => c.GetParameters().Length).First();
            var values = constructor.GetParameters().Select(p =>
            {
                var argument = arguments.LastOrDefault(a => a.Name == p.Name);
                // No cycle check is made here, so two classes that take each other recurse until
                // the stack overflows; Ninject instead throws an ActivationException for a
                // cyclical dependency.
                return argument != null ? argument.GetValue() : kernel.Get(p.ParameterType, null, Enumerable.Empty<IConstructorArgument>());
            });
            return constructor.Invoke(values.ToArray());
        }
    }

    public class ActivationException : Exception
    {
        public ActivationException(string message) : base(message)
        {
        }
    }
}
