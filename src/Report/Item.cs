/*
 * Models one node in a tree of report items. Each item has an id, a localized name, an enabled
 * flag, a group object, a data object and a resource key used to find its rendering DataTemplate.
 * The public setters route through SetValue, and DoOnPropertyChanged pushes every IsEnabled change
 * down to the children, so it spreads through the whole subtree. Serialize and the nested
 * Activator form a pair that uses the same string keys. The Activator creates a blank item, then
 * fills its fields from the stored data.
 */
using System;
using System.Collections.Generic;
using AstraSW.Common.Collections;
using AstraSW.Common;
using AstraSW.Common.Events;
using AstraSW.Common.XML;
using System.Collections;
using System.Windows;
using AstraSW.Common.PropertyDefinitions;
using AstraSW.Common.Undo;
using AstraSW.Modelling.Properties;
using AstraSW.Math.Properties;
using AstraSW.Common.Tasks;
using AstraSW.UI.WPF.Reports;
using AstraSW.Modelling.Scene.Nodes.Factories.D3;
using AstraSW.Modelling.Scene.Nodes.D3;
using BuildingDesign.Project;
using AstraSW.UI.WPF;
using AstraSW.UI.WPF.UserSettings;

namespace BuildingDesign.Report
{
    public class Item : NotifyPropertyChange, IId<string>, IChildren<Item>, IEnableableWritable, ISerializable
    {
        /// <summary>
        /// The runtime type of the group scopes the template lookup in DataTemplate.
        /// </summary>
        private object _group;
        private object _data;
        private IMultiCulture<string> _name;
        private string _id;
        private string _templateResourceKey;
        private NotifyChangeList<Item> _children;
        private bool _isEnabled;
        /// <summary>
        /// When this is false, Serialize leaves out Data.
        /// </summary>
        private bool _storeData;
        /// <summary>
        /// Resolved lazily on first access and cached; it is never serialized.
        /// </summary>
        private DataTemplate _dataTemplate;
        private Project.Project _project;

        /// <summary>
        /// Reads back the keys that Serialize writes. A missing key gives false for IsEnabled and
        /// StoreData, and null for the other typed reads.
        /// </summary>
        public class Activator : IObjectActivator
        {
            #region IObjectActivator Members

            public bool CanFillProperties
            {
                get { return true; }
            }

            public object CreateObject(IDeserializationData data)
            {
                return new Item();
            }

            public void FillProperties(IDeserializationData data, object item)
            {
                var element = (Item)item;
                // Name and Children are assigned through their setters. The remaining fields are
                // written directly, so no change notification is raised for them.
                element.Name = data.GetPropertyValue<IMultiCulture<string>>("Name", null);
                element.Children = data.GetPropertyValue<NotifyChangeList<Item>>("Children", null);
                element._project = data.GetPropertyValue<Project.Project>("Project", null);
                element._id = data.GetPropertyValue<string>("Id", null);
                element._templateResourceKey = data.GetPropertyValue<string>("_templateResourceKey", null);
                element._isEnabled = data.GetPropertyValue<bool>("IsEnabled", false);
                element._group = data.GetPropertyValue("Group");
                element._data = data.GetPropertyValue("Data");
                element._storeData = data.GetPropertyValue<bool>("StoreData", false);
            }

            #endregion
        }

        /// <summary>
        /// Used only by the Activator. It leaves _children null until FillProperties assigns it.
        /// </summary>
        private Item() { }

        /// <summary>
        /// A new item stores its data by default and starts with an empty child list.
        /// </summary>
        public Item(Project.Project project, string id, string templateResourceKey, bool isEnabled=true)
        {
            _project = project;
            _id = id;
            _templateResourceKey = templateResourceKey;
            _isEnabled = isEnabled;
            _storeData = true;
            Children = new NotifyChangeList<Item>();
        }


        public string Id
        {
            get { return _id; }
        }

        public IMultiCulture<string> Name
        {
            get { return _name; }
            set { SetValue("Name", value != _name, value, _name, () => _name = value, true); }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { SetValue("IsEnabled", value != _isEnabled, value, _isEnabled, () => _isEnabled = value); }
        }

        public bool StoreData
        {
            get { return _storeData; }
            set { SetValue("StoreData", value != _storeData, value, _storeData, () => _storeData = value); }
        }

        public NotifyChangeList<Item> Children
        {
            get { return _children; }
            // The setter is private, so the list is only replaced here and during deserialization.
            // Callers change the contents of the existing list.
            private set { SetValue("Children", value != _children, value, _children, () => _children = value, true); }
        }

        public object Group
        {
            get { return _group; }
            set
            {
                SetValue("Group", _group != value, value, _group, () => _group = value);
            }
        }

        public object Data
        {
            get { return _data; }
            set
            {
                SetValue("Data", value != _data, value, _data, () => _data = value);
            } 
        }

        public DataTemplate DataTemplate
        {
            get 
            {
                // The lookup happens only once a group is set. The key combines the group's
                // runtime type with _templateResourceKey, so different group types can supply
                // different templates under the same key name. Because the result is cached,
                // changing Group afterwards does not re-resolve it.
                if (_dataTemplate == null && _group != null)
                {
                    _dataTemplate = Application.Current.FindResource(new ComponentResourceKey(_group.GetType(), _templateResourceKey)) as DataTemplate;
                    // Seal locks the template against further changes before it is shared.
                    _dataTemplate.Seal();
                }
                return _dataTemplate;
            } 
        }

        public Project.Project Project
        {
            get { return _project; }
        }

        IEnumerable<Item> IChildren<Item>.Children
        {
            get { return _children; }
        }

        public bool Equals(IId<string> other)
        {
            // Items compare equal by Id alone.
            return other.Id == Id;
        }

        public void Serialize(ISerializationData data)
        {
            data.Add(_group, "Group");
            data.Add(_name, "Name");
            data.Add(_id, "Id");
            // This key must match the one FillProperties reads.
            data.Add(_templateResourceKey, "_templateResourceKey");
            // StoreData is always written, even when Data is skipped, so a reload restores the
            // flag as well.
            if (StoreData)
            {
                data.Add(_data, "Data");
            }
            data.AddValueType(StoreData, "StoreData");
            data.AddValueType(IsEnabled, "IsEnabled");
            data.AddArray(_children, "Children");
        }

        public void SetupFrom(AstraSW.Modelling.Scene.Nodes.ISceneNode<AstraSW.Math.LinearAlgebra.Vector3> sceneNode)
        {
            // Takes the culture-invariant value of the node's name. Setting IsEnabled also
            // cascades to the children.
            Name = sceneNode.Name.Invariant();
            IsEnabled = sceneNode.IsEnabled;
        }

        protected override object DoClone()
        {
            throw new NotSupportedException();
        }

        protected override void DoOnPropertyChanged(string propertyName, object newValue=null, object oldValue=null)
        {
            base.DoOnPropertyChanged(propertyName, newValue, oldValue);
            // Each child's setter raises its own notification, which recurses in turn. Disabling a
            // root item therefore also disables its children and grandchildren.
            if (propertyName == "IsEnabled")
            {
                foreach (var child in _children)
                {
                    child.IsEnabled = _isEnabled;
                }
            }
        }
    }
}
