// Stand-in for Mono.Android's Android.Runtime: the JNI handle types and the attribute that the app names.
using System;

namespace Android.Runtime
{
    /// <summary>A Java peer; here it has no JNI handle.</summary>
    public interface IJavaObject : IDisposable
    {
        IntPtr Handle { get; }
    }

    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2,
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }
}
