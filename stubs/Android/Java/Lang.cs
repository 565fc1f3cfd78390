// Stand-in for Mono.Android's Java.Lang and Java.Lang.Reflect: Object (the Java peer base), Class
// and Method over .NET reflection, so `x.Class.GetMethod("createBond", null).Invoke(x, null)`
// calls the .NET method of that name (CreateBond) on x.
using System;
using System.Linq;
using System.Reflection;
using Android.Runtime;

namespace Java.Lang
{
    public class Object : IJavaObject, IDisposable
    {
        readonly object _value;

        public Object()
        {
        }

        public Object(IntPtr handle, JniHandleOwnership transfer)
        {
        }

        Object(object value)
        {
            _value = value;
        }

        /// <summary>
        /// Always zero here, where Mono.Android gives the JNI reference of the Java peer; the
        /// handle constructor also ignores both of its arguments.
        /// </summary>
        public IntPtr Handle => IntPtr.Zero;

        public Class Class => new Class(GetType());

        /// <summary>Wraps a .NET value as Java boxes it (Integer, Boolean, String...).</summary>
        internal static Object Box(object value) => value == null ? null : value as Object ?? new Object(value);

        internal object Value => _value;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        public static implicit operator Object(int value) => new Object(value);

        public static explicit operator int(Object value) => Convert.ToInt32(value._value);

        public override bool Equals(object obj) => _value != null && obj is Object other ? Equals(_value, other._value) : base.Equals(obj);

        public override int GetHashCode() => _value?.GetHashCode() ?? base.GetHashCode();

        public override string ToString() => _value?.ToString() ?? GetType().FullName;
    }

    public sealed class Class : Object
    {
        internal Class(Type type)
        {
            Type = type;
        }

        internal Type Type { get; }

        public string Name => Type.FullName;

        /// <summary>Finds the public method whose name matches ignoring case (Java's camelCase) and whose parameter count matches.</summary>
        public Reflect.Method GetMethod(string name, params Class[] parameterTypes)
        {
            // Parameter types other than their count are ignored and non-public methods are
            // searched too, so the first match by name and count wins; Java's getMethod finds only
            // public methods matching each type.
            int count = parameterTypes?.Length ?? 0;
            var method = Type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static)
                .FirstOrDefault(m => string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase) && m.GetParameters().Length == count);
            if (method == null)
            {
                throw new NoSuchMethodException(name);
            }

            return new Reflect.Method(method);
        }
    }

    public class Exception : System.Exception
    {
        public Exception()
        {
        }

        public Exception(string message) : base(message)
        {
        }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException()
        {
        }

        public RuntimeException(string message) : base(message)
        {
        }
    }

    public class IllegalArgumentException : RuntimeException
    {
        public IllegalArgumentException(string message) : base(message)
        {
        }
    }

    public class NoSuchMethodException : Exception
    {
        public NoSuchMethodException(string message) : base(message)
        {
        }
    }
}

namespace Java.Lang.Reflect
{
    public sealed class Method : Java.Lang.Object
    {
        readonly MethodInfo _method;

        internal Method(MethodInfo method)
        {
            _method = method;
        }

        public string Name => _method.Name;

        /// <summary>Calls the method; a returned .NET value comes back boxed as a Java object.</summary>
        public Java.Lang.Object Invoke(Java.Lang.Object obj, params Java.Lang.Object[] args)
        {
            var parameters = _method.GetParameters();
            var values = new object[parameters.Length];
            for (int i = 0; i < values.Length; i++)
            {
                var arg = args[i];
                values[i] = arg != null && arg.Value != null && !parameters[i].ParameterType.IsInstanceOfType(arg) ? arg.Value : arg;
            }

            try
            {
                return Java.Lang.Object.Box(_method.Invoke(_method.IsStatic ? null : obj, values));
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                throw new InvocationTargetException(e.InnerException);
            }
        }
    }

    public class InvocationTargetException : Java.Lang.Exception
    {
        public InvocationTargetException(System.Exception cause) : base(cause.Message)
        {
            Cause = cause;
        }

        public System.Exception Cause { get; }
    }
}
