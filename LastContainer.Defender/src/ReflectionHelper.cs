/*
 * Loads dependency assemblies that are embedded as manifest resources when normal probing fails.
 * InitDll hooks AppDomain.AssemblyResolve. The handler reduces the requested name to its simple
 * name plus ".dll", finds a resource whose name ends with it, and loads its bytes. Returning null
 * lets the load fail as usual.
 */
namespace LastContainer.Defender
{
    using System;
    using System.Linq;
    using System.Reflection;

    internal static class ReflectionHelper
    {
        /// <summary>
        /// 关联解决内嵌dll问题
        /// </summary>
        public static void InitDll()
        {
            AppDomain.CurrentDomain.AssemblyResolve +=
                (sender, args) =>
                    {
                        var names =
                            typeof(ReflectionHelper).Assembly
                                .GetManifestResourceNames();
                        // A request such as "Foo, Culture=neutral" becomes "Foo.dll".
                        var assemblyName = new AssemblyName(args.Name).Name
                                           + ".dll";
                        // EndsWith ignores the namespace and folder prefix that resource names
                        // carry; if several resources match, the first one wins.
                        var resourceName = names.FirstOrDefault(
                            x => x.EndsWith(assemblyName));

                        if (string.IsNullOrEmpty(resourceName))
                        {
                            return null;
                        }

                        using (var stream = Assembly.GetExecutingAssembly()
                            .GetManifestResourceStream(resourceName))
                        {
                            if (stream == null)
                            {
                                return null;
                            }

                            var resBytes = new byte[stream.Length];
                            stream.Read(resBytes, 0, resBytes.Length);
                            return Assembly.Load(resBytes);
                        }
                    };
        }
    }
}
