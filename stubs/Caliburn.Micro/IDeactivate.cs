// Stand-in for Caliburn.Micro 3.x IDeactivate: a screen its conductor deactivates, and maybe closes.
namespace Caliburn.Micro
{
    public interface IDeactivate
    {
        void Deactivate(bool close);
    }
}
