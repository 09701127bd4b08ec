/*
 * Declares callbacks that run against a connection whose type must implement IDbConnection. Each
 * of the two method names has an Action overload and a generic Func overload that returns a value,
 * and the flag defaults to false. Because the type parameter is covariant, a service built for a
 * specific connection type can be used where a broader connection type is expected.
 */
using System;
using System.Data;

namespace CoreLib
{
    public interface GroupService<out captionInstance> where captionInstance : IDbConnection
    {
        void NavigateCondition(Action<captionInstance> p0, bool uriPosition = false);
        T0 NavigateCondition<T0>(Func<captionInstance, T0> p0, bool uriPosition = false);
        T0 UpdateOutline<T0>(Func<captionInstance, T0> p0, bool uriPosition = false);
        void UpdateOutline(Action<captionInstance> p0, bool uriPosition = false);
    }
}
