// Stand-in for the absent vendor framework: scene node factories that generate their children from a template (grid layout).
using System.Collections.Generic;
using System.Linq;
using AstraSW.Common;
using AstraSW.Common.PropertyDefinitions;
using AstraSW.Common.XML;
using AstraSW.Math.LinearAlgebra;

namespace AstraSW.Modelling.Scene.Nodes.Factories
{
    public abstract class SceneNodeFactory<V> : SceneNode<V> where V : struct, IVector<V, double>
    {
        public static readonly IProperty TemplateProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<SceneNodeFactory<V>>("Template");

        private ISceneNode<V> _template;
        private bool _skipRegeneration;

        public ISceneNode<V> Template
        {
            get { return _template; }
            set { SetValue(TemplateProperty.Name, !ReferenceEquals(value, _template), value, _template, () => _template = value, true); }
        }

        public bool SkipRegeneration
        {
            get { return _skipRegeneration; }
            set { _skipRegeneration = value; }
        }

        protected void Regenerate()
        {
            if (_skipRegeneration)
            {
                return;
            }
            if (PrepareRegeneration())
            {
                DoRegenerate();
            }
        }

        protected virtual bool PrepareRegeneration()
        {
            return _template != null;
        }

        // Replaces the generated children by fresh copies of the template, one per item; items that are not valid are dropped.
        protected virtual void DoRegenerate()
        {
            Children.Remove(Children.Where(c => c.IsGenerated()).ToArray());
            foreach (var transformation in CreateItemTransformations())
            {
                var item = (ISceneNode<V>)_template.Clone();
                item.Transformation = transformation;
                item.SetIsGenerated(true);
                Children.Add(item);
                if (!IsNodeValid(item))
                {
                    Children.Remove(item);
                }
            }
        }

        protected abstract IEnumerable<ITransformation<V, double>> CreateItemTransformations();

        protected virtual bool IsNodeValid(ISceneNode<V> node)
        {
            return true;
        }

        protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
        {
            base.DoOnPropertyChanged(propertyName, newValue, oldValue);
            if (propertyName == TemplateProperty.Name)
            {
                Regenerate();
            }
        }

        public override IEnumerable<IProperty> AvailableProperties
        {
            get
            {
                foreach (var p in base.AvailableProperties)
                {
                    yield return p;
                }
                yield return TemplateProperty;
            }
        }

        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);
            data.Add(_template, "Template", SerializationType.Element);
        }

        protected override object DoClone()
        {
            var clone = (SceneNodeFactory<V>)base.DoClone();
            clone._template = _template == null ? null : (ISceneNode<V>)_template.Clone();
            clone.RegisterSubChange(true, clone._template, "Template");
            return clone;
        }

        public new abstract class Activator : SceneNode<V>.Activator
        {
            public override void FillProperties(IDeserializationData data, object item)
            {
                base.FillProperties(data, item);
                var factory = (SceneNodeFactory<V>)item;
                factory._template = data.GetPropertyValue("Template") as ISceneNode<V>;
                factory.RegisterSubChange(true, factory._template, "Template");
            }
        }
    }

    public abstract class GridNodeFactory<V> : SceneNodeFactory<V> where V : struct, IVector<V, double>
    {
        public static readonly IProperty WidthCountProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<GridNodeFactory<V>>("WidthCount");
        public static readonly IProperty DepthCountProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<GridNodeFactory<V>>("DepthCount");
        public static readonly IProperty WidthStepProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<GridNodeFactory<V>>("WidthStep");
        public static readonly IProperty DepthStepProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<GridNodeFactory<V>>("DepthStep");
        public static readonly IProperty ItemRotationProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<GridNodeFactory<V>>("ItemRotation");

        private int _widthCount = 1;
        private int _depthCount = 1;
        private double _widthStep = 1;
        private double _depthStep = 1;
        private ITransformation<V, double> _itemRotation;

        public int WidthCount
        {
            get { return _widthCount; }
            set { SetValue(WidthCountProperty.Name, value != _widthCount, value, _widthCount, () => _widthCount = value); }
        }

        public int DepthCount
        {
            get { return _depthCount; }
            set { SetValue(DepthCountProperty.Name, value != _depthCount, value, _depthCount, () => _depthCount = value); }
        }

        public double WidthStep
        {
            get { return _widthStep; }
            set { SetValue(WidthStepProperty.Name, value != _widthStep, value, _widthStep, () => _widthStep = value); }
        }

        public double DepthStep
        {
            get { return _depthStep; }
            set { SetValue(DepthStepProperty.Name, value != _depthStep, value, _depthStep, () => _depthStep = value); }
        }

        public ITransformation<V, double> ItemRotation
        {
            get { return _itemRotation; }
            set { SetValue(ItemRotationProperty.Name, !ReferenceEquals(value, _itemRotation), value, _itemRotation, () => _itemRotation = value); }
        }

        // Position of the item in column x and row y of the grid, both measured from the first item.
        protected abstract ITransformation<V, double> CreateTransformation(double x, double y);

        protected override bool PrepareRegeneration()
        {
            return base.PrepareRegeneration() && _widthCount > 0 && _depthCount > 0;
        }

        protected override IEnumerable<ITransformation<V, double>> CreateItemTransformations()
        {
            for (int j = 0; j < _depthCount; j++)
            {
                for (int i = 0; i < _widthCount; i++)
                {
                    var position = CreateTransformation(i * _widthStep, j * _depthStep);
                    yield return _itemRotation == null ? position : _itemRotation.Append(position);
                }
            }
        }

        // Chooses counts whose product holds count items, shaped like the area, and spreads them evenly over it (steps never below the item size when asked).
        protected void DoDeploy(int count, Size2 area, Size2 itemSize, bool keepItemSize)
        {
            if (count <= 0 || area.IsNaN)
            {
                return;
            }
            double ratio = area.Height > 0 ? area.Width / area.Height : count;
            int widthCount = System.Math.Max(1, System.Math.Min(count, (int)System.Math.Round(System.Math.Sqrt(count * ratio))));
            int depthCount = System.Math.Max(1, (int)System.Math.Ceiling(count / (double)widthCount));
            bool skip = SkipRegeneration;
            SkipRegeneration = true;
            WidthCount = widthCount;
            DepthCount = depthCount;
            WidthStep = RoundValue(keepItemSize ? System.Math.Max(itemSize.Width, area.Width / widthCount) : area.Width / widthCount);
            DepthStep = RoundValue(keepItemSize ? System.Math.Max(itemSize.Height, area.Height / depthCount) : area.Height / depthCount);
            SkipRegeneration = skip;
            Regenerate();
        }

        protected static double RoundValue(double value)
        {
            return System.Math.Round(value, 3);
        }

        protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
        {
            base.DoOnPropertyChanged(propertyName, newValue, oldValue);
            if (propertyName == WidthCountProperty.Name || propertyName == DepthCountProperty.Name || propertyName == WidthStepProperty.Name
                || propertyName == DepthStepProperty.Name || propertyName == ItemRotationProperty.Name)
            {
                Regenerate();
            }
        }

        public override IEnumerable<IProperty> AvailableProperties
        {
            get
            {
                foreach (var p in base.AvailableProperties)
                {
                    yield return p;
                }
                yield return WidthCountProperty;
                yield return DepthCountProperty;
                yield return WidthStepProperty;
                yield return DepthStepProperty;
                yield return ItemRotationProperty;
            }
        }

        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);
            data.AddValueType(_widthCount, "WidthCount");
            data.AddValueType(_depthCount, "DepthCount");
            data.AddValueType(_widthStep, "WidthStep");
            data.AddValueType(_depthStep, "DepthStep");
            data.Add(_itemRotation, "ItemRotation");
        }

        public new abstract class Activator : SceneNodeFactory<V>.Activator
        {
            public override void FillProperties(IDeserializationData data, object item)
            {
                base.FillProperties(data, item);
                var factory = (GridNodeFactory<V>)item;
                factory._widthCount = data.GetPropertyValue<int>("WidthCount", 1);
                factory._depthCount = data.GetPropertyValue<int>("DepthCount", 1);
                factory._widthStep = data.GetPropertyValue<double>("WidthStep", 1.0);
                factory._depthStep = data.GetPropertyValue<double>("DepthStep", 1.0);
                factory._itemRotation = data.GetPropertyValue("ItemRotation") as ITransformation<V, double>;
            }
        }
    }
}
