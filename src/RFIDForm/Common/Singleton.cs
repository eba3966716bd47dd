/*
 * Holds one shared T per type argument, built with its parameterless constructor.
 */
namespace Common
{
    public class Singleton<T> where T : class, new()
    {
        public static T Instance { get; } = new T();
    }
}
