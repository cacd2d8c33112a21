using System.Reflection;

namespace BRARAVEL.Api;

/// <summary>
/// The platform's beans: one shared instance per concrete class, made on first request with its
/// parameterless constructor.
/// </summary>
public static class SpringApplicationContext
{
    private static readonly Dictionary<Type, object> beans = new();
    private static readonly Dictionary<(Type, string), Type> types = new();

    /// <summary>
    /// For an abstract class or interface, the bean of the one concrete class in the loaded
    /// assemblies that derives from it.
    /// </summary>
    public static T getBean<T>() => (T)Bean(typeof(T), null);

    /// <summary>
    /// The bean of the concrete class of that simple name that is a T.
    /// </summary>
    public static T getBean<T>(string name) => (T)Bean(typeof(T), name);

    private static object Bean(Type type, string name)
    {
        lock (beans)
        {
            if (!types.TryGetValue((type, name), out var concrete))
                types[(type, name)] = concrete = name == null && !type.IsAbstract
                    ? type
                    : ConcreteTypes(type).Single(t => name == null || t.Name == name);
            if (!beans.TryGetValue(concrete, out var bean))
                beans[concrete] = bean = Activator.CreateInstance(concrete);
            return bean;
        }
    }

    private static IEnumerable<Type> ConcreteTypes(Type type) =>
        AppDomain.CurrentDomain.GetAssemblies()
            .SelectMany(a => a.IsDynamic ? Type.EmptyTypes : LoadableTypes(a))
            .Where(t => t.IsClass && !t.IsAbstract && type.IsAssignableFrom(t));

    private static Type[] LoadableTypes(Assembly assembly)
    {
        try { return assembly.GetTypes(); }
        catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
    }
}
