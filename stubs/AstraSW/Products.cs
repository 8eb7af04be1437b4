// Stand-in for the absent vendor framework: catalogue items and products with their descriptive properties and size dynamic properties.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using AstraSW.Common;
using AstraSW.Common.Collections;
using AstraSW.Common.PropertyDefinitions;
using AstraSW.Common.XML;
using AstraSW.Data;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Modelling.Scene.Nodes;

namespace AstraSW.Products
{
    public class Group
    {
    }

    public class Item<T> : DynamicProperties, IId<string> where T : Item<T>
    {
        public static readonly IProperty IdProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<Item<T>>("Id");

        private string _id;

        public string Id
        {
            get { return _id; }
            set { SetValue("Id", _id != value, value, _id, () => _id = value); }
        }

        public override IEnumerable<IProperty> AvailableProperties
        {
            get { return new[] { IdProperty }.Concat(base.AvailableProperties); }
        }

        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);
            data.AddReferenceType(_id, "Id");
        }

        public new abstract class Activator : DynamicProperties.Activator
        {
            public override void FillProperties(IDeserializationData data, object item)
            {
                base.FillProperties(data, item);
                ((Item<T>)item)._id = data.GetPropertyValue<string>("Id", null);
            }
        }
    }

    public class ItemWithNameDescription<T> : Item<T> where T : ItemWithNameDescription<T>
    {
        public static readonly IProperty NameProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<ItemWithNameDescription<T>>("Name");
        public static readonly IProperty DescriptionProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<ItemWithNameDescription<T>>("Description");

        private IMultiCulture<string> _name;
        private IMultiCulture<string> _description;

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

        public override IEnumerable<IProperty> AvailableProperties
        {
            get { return new[] { NameProperty, DescriptionProperty }.Concat(base.AvailableProperties); }
        }

        public override string ToString()
        {
            return _name == null ? base.ToString() : _name.ToString();
        }

        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);
            data.Add(_name, "Name");
            data.Add(_description, "Description");
        }

        public new abstract class Activator : Item<T>.Activator
        {
            public override void FillProperties(IDeserializationData data, object item)
            {
                base.FillProperties(data, item);
                var named = (ItemWithNameDescription<T>)item;
                named._name = data.GetPropertyValue<IMultiCulture<string>>("Name", null);
                named._description = data.GetPropertyValue<IMultiCulture<string>>("Description", null);
            }
        }
    }

    public class Product : ItemWithNameDescription<Product>
    {
        public static readonly IProperty TypeProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<Product>("Type");
        public static readonly IProperty ProducerProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<Product>("Producer");
        public static readonly IProperty SupplierProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<Product>("Supplier");
        public static readonly IProperty GroupsProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<Product>("Groups");
        public static readonly IProperty ContainerProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<Product>("Container");
        public static readonly IProperty ContentProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<Product>("Content");
        public static readonly IProperty MemoProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<Product>("Memo");
        public static readonly IProperty SpecificationProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<Product>("Specification");
        public static readonly IProperty AppearancesProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<Product>("Appearances");

        private string _type;
        private Company _producer;
        private Company _supplier;
        private Product _container;
        private IMultiCulture<string> _memo;
        private IMultiCulture<string> _specification;
        private readonly ObservableCollection<string> _groups = new ObservableCollection<string>();
        private readonly ObservableCollection<Product> _content = new ObservableCollection<Product>();
        private readonly ObservableCollection<object> _appearances = new ObservableCollection<object>();

        public string Type
        {
            get { return _type; }
            set { SetValue("Type", _type != value, value, _type, () => _type = value); }
        }

        public Company Producer
        {
            get { return _producer; }
            set { SetValue("Producer", !ReferenceEquals(_producer, value), value, _producer, () => _producer = value, true); }
        }

        public Company Supplier
        {
            get { return _supplier; }
            set { SetValue("Supplier", !ReferenceEquals(_supplier, value), value, _supplier, () => _supplier = value, true); }
        }

        public Product Container
        {
            get { return _container; }
            set { SetValue("Container", !ReferenceEquals(_container, value), value, _container, () => _container = value); }
        }

        public IMultiCulture<string> Memo
        {
            get { return _memo; }
            set { SetValue("Memo", !ReferenceEquals(_memo, value), value, _memo, () => _memo = value, true); }
        }

        public IMultiCulture<string> Specification
        {
            get { return _specification; }
            set { SetValue("Specification", !ReferenceEquals(_specification, value), value, _specification, () => _specification = value, true); }
        }

        public IList<string> Groups { get { return _groups; } }
        public IList<Product> Content { get { return _content; } }
        public IList<object> Appearances { get { return _appearances; } }

        public override IEnumerable<IProperty> AvailableProperties
        {
            get
            {
                return base.AvailableProperties.Concat(new[] { TypeProperty, ProducerProperty, SupplierProperty, GroupsProperty, ContainerProperty, ContentProperty, MemoProperty, SpecificationProperty, AppearancesProperty });
            }
        }

        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);
            data.AddReferenceType(_type, "Type");
            data.Add(_producer, "Producer");
            data.Add(_supplier, "Supplier");
            data.Add(_container, "Container", SerializationType.Reference);
            data.Add(_memo, "Memo");
            data.Add(_specification, "Specification");
            data.AddArray(_groups.ToArray(), "Groups");
            data.AddArray(_content.ToArray(), "Content");
            data.AddArray(_appearances.ToArray(), "Appearances");
        }

        public new class Activator : ItemWithNameDescription<Product>.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                return new Product();
            }

            public override void FillProperties(IDeserializationData data, object item)
            {
                base.FillProperties(data, item);
                var product = (Product)item;
                product._type = data.GetPropertyValue<string>("Type", null);
                product._producer = data.GetPropertyValue<Company>("Producer", null);
                product._supplier = data.GetPropertyValue<Company>("Supplier", null);
                product._container = data.GetPropertyValue<Product>("Container", null);
                product._memo = data.GetPropertyValue<IMultiCulture<string>>("Memo", null);
                product._specification = data.GetPropertyValue<IMultiCulture<string>>("Specification", null);
                Fill(product._groups, data.GetPropertyValue<IEnumerable<string>>("Groups", null));
                Fill(product._content, data.GetPropertyValue<IEnumerable<Product>>("Content", null));
                Fill(product._appearances, data.GetPropertyValue<IEnumerable<object>>("Appearances", null));
            }

            private static void Fill<V>(ICollection<V> target, IEnumerable<V> items)
            {
                target.Clear();
                if (items == null) return;
                foreach (var item in items) target.Add(item);
            }
        }
    }

    public class ResourceValue<T> : ResourceValueBase<T>
    {
        public ResourceValue(string name)
            : base(name)
        {
        }

        public new class Activator : ResourceValueBase<T>.Activator
        {
            protected override ResourceValueBase<T> DoCreateObject(string name)
            {
                return new ResourceValue<T>(name);
            }
        }
    }

    public static class Helper
    {
        public static readonly DynamicProperty WidthProperty = DynamicProperty.Register<double>("Width", typeof(Product), 0.0);
        public static readonly DynamicProperty DepthProperty = DynamicProperty.Register<double>("Depth", typeof(Product), 0.0);
        public static readonly DynamicProperty HeightProperty = DynamicProperty.Register<double>("Height", typeof(Product), 0.0);
        public static readonly DynamicProperty HangingHeightProperty = DynamicProperty.Register<double>("HangingHeight", typeof(Product), 0.0);
        public static readonly DynamicProperty InputPowerProperty = DynamicProperty.Register<double>("InputPower", typeof(Product), 0.0);

        private static readonly ConditionalWeakTable<Product, ISceneNode<Vector3>> _models = new ConditionalWeakTable<Product, ISceneNode<Vector3>>();

        public static ISceneNode<Vector3> Model3DNode(this Product product)
        {
            ISceneNode<Vector3> node;
            return _models.TryGetValue(product, out node) ? node : null;
        }

        public static void AddXMLActivators(IReader reader)
        {
            reader.Activators[typeof(Product).ToString()] = new Product.Activator();
            reader.Activators[typeof(ResourceValue<string>).ToString()] = new ResourceValue<string>.Activator();
            reader.AddArrayActivator<Product>();
            reader.AddArrayActivator<string>();
        }
    }
}
