using System;
using Splat;

namespace LorriNex.Core.Functions
{
    /// <summary>
    /// The programs' service locator, kept in Splat.
    /// </summary>
    public static class Bootstrapper
    {
        public static void Init(Action<IMutableDependencyResolver> register)
        {
            register(Locator.CurrentMutable);
        }

        public static T Resolve<T>()
        {
            return Locator.Current.GetService<T>();
        }
    }
}
