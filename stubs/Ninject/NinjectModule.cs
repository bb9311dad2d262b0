// Stand-in for Ninject's modules and binding syntax (Ninject is not served here): only the members that the
// Media Bridge's Module calls.
using Ninject.Parameters;

namespace Ninject.Modules
{
    public abstract class NinjectModule
    {
        public IKernel Kernel { get; internal set; }

        public abstract void Load();

        protected BindingBuilder<T> Bind<T>()
        {
            var binding = new Binding(typeof(T));
            Kernel.AddBinding(binding);
            return new BindingBuilder<T>(binding);
        }
    }

    /// <summary>
    /// Every call returns this same builder, so the calls chain in any order. In Ninject, by
    /// contrast, each step returns a narrower syntax interface that fixes the order: To, then
    /// scope, then Named, then arguments.
    /// </summary>
    public class BindingBuilder<T>
    {
        public BindingBuilder(Binding binding)
        {
            Binding = binding;
        }

        public Binding Binding { get; }

        public BindingBuilder<T> To<TImplementation>() where TImplementation : T
        {
            Binding.Implementation = typeof(TImplementation);
            return this;
        }

        public BindingBuilder<T> ToSelf()
        {
            Binding.Implementation = typeof(T);
            return this;
        }

        public BindingBuilder<T> InSingletonScope()
        {
            Binding.Singleton = true;
            return this;
        }

        public BindingBuilder<T> Named(string name)
        {
            Binding.Name = name;
            return this;
        }

        public BindingBuilder<T> WithConstructorArgument(string name, object value)
        {
            Binding.Arguments.Add(new ConstructorArgument(name, value));
            return this;
        }
    }
}

namespace Ninject.Parameters
{
    public interface IConstructorArgument
    {
        string Name { get; }

        object GetValue();
    }

    public class ConstructorArgument : IConstructorArgument
    {
        private readonly object _value;

        public ConstructorArgument(string name, object value)
        {
            Name = name;
            _value = value;
        }

        public string Name { get; }

        public object GetValue()
        {
            return _value;
        }
    }
}
