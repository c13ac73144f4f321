// Stand-in for Caliburn.Micro 3.x IActivate: a screen its conductor activates.
namespace Caliburn.Micro
{
    public interface IActivate
    {
        bool IsActive { get; }

        void Activate();
    }
}
