// Stand-in for Caliburn.Micro 3.x IoC: the service locator a bootstrapper points at its container.
using System;
using System.Collections.Generic;

namespace Caliburn.Micro
{
    public static class IoC
    {
        public static Func<Type, string, object> GetInstance = (service, key) =>
            throw new InvalidOperationException("IoC is not initialized.");

        public static Func<Type, IEnumerable<object>> GetAllInstances = service =>
            throw new InvalidOperationException("IoC is not initialized.");

        public static T Get<T>(string key = null)
        {
            return (T)GetInstance(typeof(T), key);
        }
    }
}
