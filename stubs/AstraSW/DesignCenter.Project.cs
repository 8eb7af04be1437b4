// Stand-in for the absent vendor framework: the project data (name, description, date, supplier, customer) and the project editor control base.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using AstraSW.Common;
using AstraSW.Common.Collections;
using AstraSW.Common.PropertyDefinitions;
using AstraSW.Common.XML;
using AstraSW.Data;

namespace AstraSW.DesignCenter.Project
{
    public class Project : DynamicProperties
    {
        public static readonly IProperty NameProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<Project>("Name");
        public static readonly IProperty DescriptionProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<Project>("Description");
        public static readonly IProperty DateProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<Project>("Date");
        public static readonly IProperty SupplierProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<Project>("Supplier");
        public static readonly IProperty CustomerProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<Project>("Customer");

        private IMultiCulture<string> _name;
        private IMultiCulture<string> _description;
        private DateTime _date;
        private Subject _supplier;
        private Subject _customer;

        public IMultiCulture<string> Name
        {
            get { return _name; }
            set { SetValue("Name", !ReferenceEquals(_name, value), value, _name, () => _name = value, true); }
        }

        public IMultiCulture<string> Description
        {
            get { return _description; }
            set { SetValue("Description", !ReferenceEquals(_description, value), value, _description, () => _description = value, true); }
        }

        public DateTime Date
        {
            get { return _date; }
            set { SetValue("Date", _date != value, value, _date, () => _date = value); }
        }

        public Subject Supplier
        {
            get { return _supplier; }
            set { SetValue("Supplier", !ReferenceEquals(_supplier, value), value, _supplier, () => _supplier = value, true); }
        }

        public Subject Customer
        {
            get { return _customer; }
            set { SetValue("Customer", !ReferenceEquals(_customer, value), value, _customer, () => _customer = value, true); }
        }

        public override IEnumerable<IProperty> AvailableProperties
        {
            get { return base.AvailableProperties.Concat(new[] { NameProperty, DescriptionProperty, DateProperty, SupplierProperty, CustomerProperty }); }
        }

        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);
            data.Add(_name, "Name");
            data.Add(_description, "Description");
            data.AddValueType(_date, "Date");
            data.Add(_supplier, "Supplier");
            data.Add(_customer, "Customer");
        }

        public new class Activator : DynamicProperties.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                return new Project();
            }

            public override void FillProperties(IDeserializationData data, object item)
            {
                base.FillProperties(data, item);
                var project = (Project)item;
                project._name = data.GetPropertyValue<IMultiCulture<string>>("Name", null);
                project._description = data.GetPropertyValue<IMultiCulture<string>>("Description", null);
                project._date = data.GetPropertyValue<DateTime>("Date", default(DateTime));
                project._supplier = data.GetPropertyValue<Subject>("Supplier", null);
                project._customer = data.GetPropertyValue<Subject>("Customer", null);
            }
        }
    }

    public class ProjectEditor : Control
    {
        public static readonly DependencyProperty ProjectProperty = DependencyProperty.Register("Project", typeof(Project), typeof(ProjectEditor), new PropertyMetadata(null, (d, e) => ((ProjectEditor)d).OnProjectChanged(e)));

        private static readonly List<WeakReference<ProjectEditor>> _editors = new List<WeakReference<ProjectEditor>>();

        // Undo puts back what the last move or rotation in this editor's scene changed.
        static ProjectEditor()
        {
            System.Windows.Input.CommandManager.RegisterClassCommandBinding(typeof(ProjectEditor), new System.Windows.Input.CommandBinding(AstraSW.UI.WPF.CommandHelper.UndoCommand,
                (s, e) => AstraSW.Modelling.WPF.Scene.D3.Manipulations.Undo(s), (s, e) => e.CanExecute = AstraSW.Modelling.WPF.Scene.D3.Manipulations.CanUndo(s)));
        }

        public Project Project
        {
            get { return (Project)GetValue(ProjectProperty); }
            set { SetValue(ProjectProperty, value); }
        }

        protected virtual void OnProjectChanged(DependencyPropertyChangedEventArgs e)
        {
            lock (_editors)
            {
                _editors.RemoveAll(r => !r.TryGetTarget(out ProjectEditor editor) || editor == this);
                if (e.NewValue != null) _editors.Add(new WeakReference<ProjectEditor>(this));
            }
        }

        public static ProjectEditor FindEditor(object project)
        {
            if (project == null) return null;
            lock (_editors)
            {
                foreach (var reference in _editors)
                {
                    if (reference.TryGetTarget(out ProjectEditor editor) && ReferenceEquals(editor.Project, project))
                        return editor;
                }
            }
            return null;
        }
    }
}
