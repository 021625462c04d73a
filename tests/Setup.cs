/*
 * Shared test setup. Tests run one at a time because they share singletons such as
 * GameManager.instance and one save folder. A module initializer gives every run its own config
 * home, and SetField writes fields by name through reflection.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Setup
{
    /// <summary>Before any test: persistentDataPath points into a temporary folder.</summary>
    [ModuleInitializer]
    internal static void UseTemporaryHome()
    {
        // A new GUID folder per run keeps saves from different runs apart.
        string home = Path.Combine(Path.GetTempPath(), "program-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(home);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
    }

    /// <summary>Sets an inspector field, as a scene would.</summary>
    internal static void SetField(object target, string name, object value)
    {
        // Walks up the base types because GetField with these flags does not return private fields
        // declared on a base class. An unknown name throws ArgumentException carrying that name.
        for (Type t = target.GetType(); t != null; t = t.BaseType)
        {
            FieldInfo field = t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (field != null) { field.SetValue(target, value); return; }
        }
        throw new ArgumentException(name);
    }
}
