// Stand-in for Ninject (not served): a small kernel with the members the app calls. Bindings made
// with Bind<T>().To<U>() (optionally InSingletonScope()) and constructor injection of whatever the
// kernel can resolve; an unbound concrete class is built as it is asked for, as Ninject does.
using System;
using System.Collections.Generic;
using System.Linq;
using Ninject.Modules;
using Ninject.Syntax;

namespace Ninject
{
    public interface IKernel : IResolutionRoot
    {
    }

    public static class ResolutionExtensions
    {
        public static T Get<T>(this IResolutionRoot root)
        {
            return (T)root.Get(typeof(T));
        }
    }

    public class ActivationException : Exception
    {
        public ActivationException(string message) : base(message)
        {
        }
    }

    public class StandardKernel : IKernel
    {
        private readonly Dictionary<Type, Binding> _bindings = new Dictionary<Type, Binding>();
        private readonly HashSet<Type> _activating = new HashSet<Type>();
        private readonly object _lock = new object();

        public StandardKernel(params INinjectModule[] modules)
        {
            foreach (var module in modules)
            {
                module.OnLoad(this);
            }
        }

        internal void AddBinding(Binding binding)
        {
            // A second binding for the same service throws here, as it is made; Ninject accepts it
            // and throws only when that service is resolved and more than one binding matches.
            if (_bindings.ContainsKey(binding.Service))
            {
                throw new ActivationException($"More than one binding for {binding.Service}");
            }
            _bindings.Add(binding.Service, binding);
        }

        public object Get(Type service)
        {
            lock (_lock)
            {
                if (_bindings.TryGetValue(service, out var binding))
                {
                    if (binding.Singleton && binding.Instance != null)
                    {
                        return binding.Instance;
                    }
                    var instance = Activate(binding.Implementation);
                    if (binding.Singleton)
                    {
                        binding.Instance = instance;
                    }
                    return instance;
                }
                if (service.IsClass && !service.IsAbstract)
                {
                    return Activate(service);
                }
                throw new ActivationException($"No binding for {service}");
            }
        }

        private bool CanResolve(Type type)
        {
            return _bindings.ContainsKey(type) || (type.IsClass && !type.IsAbstract && type != typeof(string));
        }

        /// <summary>
        /// Uses the public constructor with the most parameters that can all be resolved.
        /// </summary>
        private object Activate(Type type)
        {
            if (!_activating.Add(type))
            {
                throw new ActivationException($"Cyclical dependency while activating {type}");
            }
            try
            {
                var constructor = type.GetConstructors()
                    .Where(c => c.GetParameters().All(p => CanResolve(p.ParameterType)))
                    .OrderByDescending(c => c.GetParameters().Length)
                    .FirstOrDefault() ?? throw new ActivationException($"No usable constructor for {type}");
                var arguments = constructor.GetParameters().Select(p => Get(p.ParameterType)).ToArray();
                return constructor.Invoke(arguments);
            }
            finally
            {
                _activating.Remove(type);
            }
        }
    }

    internal class Binding
    {
        public Type Service { get; set; }
        public Type Implementation { get; set; }
        public bool Singleton { get; set; }
        public object Instance { get; set; }
    }
}

namespace Ninject.Modules
{
    public interface INinjectModule
    {
        void OnLoad(IKernel kernel);
    }

    public abstract class NinjectModule : INinjectModule
    {
        private StandardKernel _kernel;

        public void OnLoad(IKernel kernel)
        {
            // Only a StandardKernel works here, as the cast throws InvalidCastException for any
            // other kernel; a Ninject module loads into any IKernel.
            _kernel = (StandardKernel)kernel;
            Load();
        }

        public abstract void Load();

        public IBindingToSyntax<T> Bind<T>()
        {
            var binding = new Binding { Service = typeof(T), Implementation = typeof(T) };
            _kernel.AddBinding(binding);
            return new BindingBuilder<T>(binding);
        }
    }
}

namespace Ninject.Syntax
{
    public interface IResolutionRoot
    {
        object Get(Type service);
    }

    public interface IBindingToSyntax<T>
    {
        IBindingInSyntax<TImplementation> To<TImplementation>() where TImplementation : T;
    }

    public interface IBindingInSyntax<T>
    {
        void InSingletonScope();
    }

    internal class BindingBuilder<T> : IBindingToSyntax<T>, IBindingInSyntax<T>
    {
        private readonly Binding _binding;

        public BindingBuilder(Binding binding)
        {
            _binding = binding;
        }

        public IBindingInSyntax<TImplementation> To<TImplementation>() where TImplementation : T
        {
            _binding.Implementation = typeof(TImplementation);
            return new BindingBuilder<TImplementation>(_binding);
        }

        public void InSingletonScope()
        {
            _binding.Singleton = true;
        }
    }
}
