/*
 * Edits a list of T items: new items come from a default factory named after T, and adding and
 * removing are always allowed. Add only uses the factory on an empty list. Otherwise it appends
 * the list's last element again. Removing an Item drops it by index and, when the items don't
 * report changes themselves, refreshes the view and moves the current position back by one.
 */
using AstraSW.Common.Factories;
using AstraSW.UI.WPF;
using System.Collections.Generic;
using System.Linq;

namespace BuildingDesign
{
    /// <summary>
    /// This class gives the possibility to extend the edited list items.
    /// </summary>
    public class ListEditorViewModel<T> : AstraSW.UI.WPF.ListEditorViewModel where T : new()
    {
        public ListEditorViewModel() : base()
        {
            ItemFactory = new DefaultFactory<T>("DefaultFactory_" + typeof(T).Name);
        }

        protected override bool OnCanAdd(object parameter)
        {
            return true;
        }

        protected override bool OnCanRemove(object parameter)
        {
            return true;
        }

        protected override void OnAdd(object parameter)
        {
            if (Model == null)
                return;
            if (Model.Count == 0)
            {
                base.OnAdd(parameter);
            }
            else
            {
                // A non-empty list gets its last element appended again instead of a factory-made
                // item; for a reference type T both entries are the same object.
                Model.Add(((IList<T>)Model).Last());
            }
        }

        protected override void OnRemove(object parameter)
        {
            if (!(parameter is Item))
            {
                base.OnRemove(parameter);
                return;
            }
            var i = (parameter as Item).Index;
            Model.RemoveAt(i);
            if (!ItemsNotifyChange)
            {
                ItemsView.Refresh();
                // The previous index is selected after removal; removing index 3 selects 2, and
                // removing index 0 gives -1, which is clamped to 0.
                i--;
                if (i < 0)
                    i = 0;
                ItemsView.MoveCurrentToPosition(i);
            }
        }
    }
}
