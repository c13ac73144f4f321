// Stand-in for GongSolutions.Wpf.DragDrop.DefaultDropHandler: what a drop target with no DropHandler does,
// moving dropped items into the target list at the insert position.
using System.Collections;
using System.Linq;
using System.Windows;

namespace GongSolutions.Wpf.DragDrop
{
    public class DefaultDropHandler : IDropTarget
    {
        public virtual void DragOver(IDropInfo dropInfo)
        {
            if (CanAcceptData(dropInfo))
            {
                dropInfo.Effects = DragDropEffects.Move;
                dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
            }
        }

        public virtual void Drop(IDropInfo dropInfo)
        {
            if (!CanAcceptData(dropInfo)) return;
            var target = (IList)((DropInfo)dropInfo).TargetCollection;
            var insertIndex = dropInfo.InsertIndex;
            foreach (var item in ExtractData(dropInfo.Data))
            {
                var oldIndex = target.IndexOf(item);
                if (oldIndex >= 0)
                {
                    // Moving within the list: the removal shifts later positions up by one.
                    target.RemoveAt(oldIndex);
                    if (oldIndex < insertIndex) insertIndex--;
                }
                if (insertIndex > target.Count) insertIndex = target.Count;
                target.Insert(insertIndex++, item);
            }
        }

        /// <summary>The target is a list that can grow and the data is an item (or items) of a drag source.</summary>
        protected static bool CanAcceptData(IDropInfo dropInfo)
        {
            if (!(dropInfo is DropInfo info) || !(info.TargetCollection is IList list) || list.IsReadOnly || list.IsFixedSize) return false;
            if (dropInfo.Data == null || dropInfo.Data is IDataObject) return false;
            var itemType = list.GetType().GetInterfaces()
                .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(System.Collections.Generic.IList<>))?
                .GetGenericArguments()[0];
            return itemType == null || ExtractData(dropInfo.Data).Cast<object>().All(itemType.IsInstanceOfType);
        }

        /// <summary>The dragged items: the data itself, or each element when several were dragged.</summary>
        public static IEnumerable ExtractData(object data)
        {
            if (data is IEnumerable enumerable && !(data is string))
                return enumerable;
            return new[] { data };
        }
    }
}
