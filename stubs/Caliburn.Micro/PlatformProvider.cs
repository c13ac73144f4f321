// Stand-in for Caliburn.Micro 3.x PlatformProvider: the provider in use; none until a bootstrapper sets one.
namespace Caliburn.Micro
{
    public static class PlatformProvider
    {
        public static IPlatformProvider Current { get; set; }
    }
}
