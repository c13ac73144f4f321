// Stand-in for Caliburn.Micro 3.x IHandle<TMessage>: a subscriber handles each published message of this type.
// (The served Caliburn.Micro.Core 5 has only Task HandleAsync(T, CancellationToken) here, which the product's void Handle(T) does not fit.)
namespace Caliburn.Micro
{
    public interface IHandle<TMessage> : IHandle
    {
        void Handle(TMessage message);
    }
}
