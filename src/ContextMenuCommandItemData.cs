/*
 * Holds an item predicate, a routed UI command and a group name together; each is set once by the
 * constructor into a readonly field and is only read back through a get-only property.
 */
using System;
using AstraSW.UI.WPF;
using Item = BuildingDesign.Project.TreeView.Item;

namespace BuildingDesign
{
    public class ContextMenuCommandItemData
    {
        /// <summary>
        /// No argument is checked, so null values are stored as given.
        /// </summary>
        public ContextMenuCommandItemData(Predicate<Item> itemPredicate, RoutedUICommandEx command, string group)
        {
            _itemPredicate = itemPredicate;
            _command = command;
            _group = group;
        }

        #region Private stuff

        private readonly Predicate<Item> _itemPredicate;
        private readonly RoutedUICommandEx _command;
        private readonly string _group;

        #endregion

        public Predicate<Item> ItemPredicate
        {
            get { return _itemPredicate; }
        }

        public RoutedUICommandEx Command
        {
            get { return _command; }
        }

        public string Group
        {
            get { return _group; }
        }
    }
}
