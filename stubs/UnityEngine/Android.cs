// Stand-in for the Unity engine: its JNI types. A Java class is found by its Java name among the C# types
// of the program (the SDK's Java side is a C# stand-in of that full name), and a call reaches its method of
// that name. Type names written "UnityEngine.X,UnityEngine.dll" find these types, as inside the engine.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static class AndroidJNI
    {
        [ModuleInitializer]
        internal static void ResolveEngineAssemblyName()
        {
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
                new AssemblyName(args.Name).Name == "UnityEngine.dll" ? typeof(AndroidJNI).Assembly : null;
        }

        public static int AttachCurrentThread()
        {
            return 0;
        }
    }

    /// <summary>
    /// Holds the generic Call so that Call(string, object[]) declared below it is the one that reflection
    /// finds for those parameter types, as it is in the engine.
    /// </summary>
    public abstract class AndroidJavaObjectBase
    {
        internal object javaObject;
        internal Type javaClass;

        public ReturnType Call<ReturnType>(string methodName, params object[] args)
        {
            return Convert<ReturnType>(Invoke(methodName, args));
        }

        public FieldType GetStatic<FieldType>(string fieldName)
        {
            return Convert<FieldType>(javaClass.GetField(fieldName).GetValue(null));
        }

        internal object Invoke(string methodName, object[] args)
        {
            return javaClass.GetMethods().First(m => m.Name == methodName && m.GetParameters().Length == args.Length).Invoke(javaObject, args);
        }

        private static T Convert<T>(object value)
        {
            if (typeof(T) == typeof(AndroidJavaObject) && value != null)
                return (T)(object)new AndroidJavaObject(value);
            return (T)value;
        }
    }

    public class AndroidJavaObject : AndroidJavaObjectBase
    {
        internal AndroidJavaObject(object javaObject)
        {
            this.javaObject = javaObject;
            javaClass = javaObject?.GetType();
        }

        public void Call(string methodName, params object[] args)
        {
            Invoke(methodName, args);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(null)
        {
            javaClass = FindClass(className);
        }

        /// <summary>Looks in the loaded assemblies, then in those beside the program, as the engine loads them all.</summary>
        private static Type FindClass(string className)
        {
            var found = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(className)).FirstOrDefault(t => t != null);
            if (found != null)
                return found;
            foreach (var file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
            {
                try
                {
                    found = Assembly.LoadFrom(file).GetType(className);
                }
                catch (BadImageFormatException)
                {
                }
                if (found != null)
                    return found;
            }
            throw new Exception("java.lang.ClassNotFoundException: " + className);
        }
    }
}
