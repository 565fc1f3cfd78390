// Stand-in for Mono.Android's Android.Resource: the framework resource ids that the app names.
namespace Android
{
    public sealed class Resource
    {
        public sealed class Color
        {
            public const int Transparent = 0x0106000d;
        }
    }
}
