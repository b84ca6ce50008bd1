using System;
using System.Collections.Concurrent;

namespace Sytazo.Composition
{
    /// <summary>
    /// 进程内的服务容器：每个类型一个实例
    /// </summary>
    public class Container
    {
        private readonly ConcurrentDictionary<Type, object> _services = new ConcurrentDictionary<Type, object>();

        public static Container Current { get; } = new Container();

        /// <summary>
        /// 取出注册的实例，没有注册时为 null
        /// </summary>
        public T Get<T>()
        {
            // The lookup is by exact type: an instance registered as an interface is not found
            // through its concrete type. For value types, the default is 0, not null.
            return _services.TryGetValue(typeof(T), out var service) ? (T)service : default(T);
        }

        /// <summary>
        /// 以 T 注册实例，替换之前的
        /// </summary>
        public void Set<T>(T service)
        {
            // The last registration wins. Setting a null value stores null rather than removing
            // the entry.
            _services[typeof(T)] = service;
        }
    }

    /// <summary>
    /// 标记一个模块
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ModuleAttribute : Attribute
    {
    }

    /// <summary>
    /// 模块：启动时初始化
    /// </summary>
    public interface IModule
    {
        void Initialize();
    }
}
