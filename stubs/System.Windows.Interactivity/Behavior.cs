// Stand-in for System.Windows.Interactivity.Behavior: a piece of behaviour attached to one element.
namespace System.Windows.Interactivity
{
    public abstract class Behavior : DependencyObject
    {
        private DependencyObject associatedObject;

        protected DependencyObject AssociatedObjectBase => associatedObject;

        protected virtual void OnAttached()
        {
        }
    }
}
