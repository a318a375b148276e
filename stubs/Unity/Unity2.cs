// Stand-in for Unity 2 (Microsoft.Practices.Unity, Microsoft.Practices.ObjectBuilder2): the members called, handed on to Unity 5.
using System.Collections.Generic;

namespace Microsoft.Practices.Unity
{
    public static class UnityContainerExtensions2
    {
        public static global::Unity.IUnityContainer RegisterInstance<T>(this global::Unity.IUnityContainer container, T instance)
        {
            return global::Unity.UnityContainerExtensions.RegisterInstance(container, instance);
        }
    }
}

namespace Microsoft.Practices.ObjectBuilder2
{
    public static class EnumerableExtensions
    {
        public static string JoinStrings<T>(this IEnumerable<T> values, string separator)
        {
            return string.Join(separator, values);
        }
    }
}
