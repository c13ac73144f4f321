// Stand-in for GongSolutions.Wpf.DragDrop.DragInfo: the drag a source starts, made from the item (or items) under the pointer.
using System.Collections;

namespace GongSolutions.Wpf.DragDrop
{
    public class DragInfo : IDragInfo
    {
        public DragInfo(object sourceItem, IEnumerable sourceItems)
        {
            SourceItem = sourceItem;
            SourceItems = sourceItems;
            Data = sourceItems is IList list && list.Count > 1 ? sourceItems : sourceItem;
        }

        public object Data { get; set; }

        public object SourceItem { get; }

        public IEnumerable SourceItems { get; }
    }
}
