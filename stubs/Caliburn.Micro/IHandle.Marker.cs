// Stand-in for Caliburn.Micro 3.x IHandle: the marker interface every IHandle<TMessage> extends.
namespace Caliburn.Micro
{
    public interface IHandle
    {
    }
}
