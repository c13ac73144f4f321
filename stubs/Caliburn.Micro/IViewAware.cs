// Stand-in for Caliburn.Micro 3.x IViewAware: a view model that keeps the view ViewModelBinder bound to it,
// so that ViewLocator hands that same view back for it.
namespace Caliburn.Micro
{
    public interface IViewAware
    {
        /// <summary>Keeps view as this model's view for context (null: the default context).</summary>
        void AttachView(object view, object context = null);

        /// <summary>The view attached for context, or null.</summary>
        object GetView(object context = null);
    }
}
