using System;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Loader;

/// <summary>
/// Runs a scenario of this test assembly with fresh copies of the game and the engine stand-in, as a
/// new start of the program would have them: the game keeps its state in statics.
/// </summary>
public static class Isolated
{
    sealed class Fresh : AssemblyLoadContext
    {
        public Fresh() : base(isCollectible: true) { }
        protected override Assembly Load(AssemblyName name)
        {
            string path = Path.Combine(AppContext.BaseDirectory, name.Name + ".dll");
            bool own = name.Name == "Game" || name.Name == "Stubs" || name.Name == "Example" || name.Name == typeof(Isolated).Assembly.GetName().Name;
            return own && File.Exists(path) ? LoadFromAssemblyPath(path) : null;
        }
    }

    /// <summary>Calls the public static method <paramref name="scenario"/> of <paramref name="type"/> in a fresh context.</summary>
    public static object Run(Type type, string scenario, params object[] args)
    {
        var context = new Fresh();
        try
        {
            Assembly tests = context.LoadFromAssemblyPath(typeof(Isolated).Assembly.Location);
            MethodInfo method = tests.GetType(type.FullName).GetMethod(scenario, BindingFlags.Public | BindingFlags.Static);
            return method.Invoke(null, args);
        }
        catch (TargetInvocationException e)
        {
            ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            throw;
        }
        finally
        {
            context.Unload();
        }
    }
}
