// Replacement for XLabs.Ioc (not served by NuGet): the service locator the app resolves device services from.
using System;
using System.Collections.Generic;

namespace XLabs.Ioc
{
    public interface IResolver
    {
        T Resolve<T>() where T : class;
    }

    public static class Resolver
    {
        private static IResolver _resolver;

        public static void SetResolver(IResolver resolver)
        {
            _resolver = resolver;
        }

        /// <summary>
        /// Null when nothing is registered for T.
        /// </summary>
        public static T Resolve<T>() where T : class
        {
            return _resolver?.Resolve<T>();
        }
    }

    public class SimpleContainer : IResolver
    {
        private readonly Dictionary<Type, object> _services = new Dictionary<Type, object>();

        public SimpleContainer Register<T>(T instance) where T : class
        {
            _services[typeof(T)] = instance;
            return this;
        }

        public IResolver GetResolver()
        {
            return this;
        }

        public T Resolve<T>() where T : class
        {
            object service;
            return _services.TryGetValue(typeof(T), out service) ? (T)service : null;
        }
    }
}
