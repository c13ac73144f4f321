// Stand-in for GongSolutions.Wpf.DragDrop.IDragInfo: what a drag source's handler learns about a drag it starts.
using System.Collections;

namespace GongSolutions.Wpf.DragDrop
{
    public interface IDragInfo
    {
        /// <summary>What the drag carries to the drop target (the dragged item or items unless the handler sets it).</summary>
        object Data { get; set; }

        /// <summary>The item the drag started on.</summary>
        object SourceItem { get; }

        /// <summary>The dragged items: the selected ones when the drag started on one of several selected items.</summary>
        IEnumerable SourceItems { get; }
    }
}
