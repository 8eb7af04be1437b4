/*
 * Builds a one-page wizard that creates an opening in a wall. The constructor adds a single
 * PageOneData that holds the wall's geometry. That page exposes the opening name and the chosen
 * factory as editable properties, and the factory editor is a combo box over the rectangle opening
 * factories that the provider lists. When the factory changes, the page copies the wall and
 * segment index from the old factory to the new one and signals that AvailableProperties changed.
 * Result reads the first page, asks its factory to create the object and names it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AstraSW.Common;
using AstraSW.Common.Collections;
using AstraSW.Common.Events;
using AstraSW.Common.Factories;
using AstraSW.Common.PropertyDefinitions;
using AstraSW.Common.WPF;
using AstraSW.Common.WPF.Glyphs;
using AstraSW.Modelling.Scene.Nodes;
using AstraSW.Modelling.Scene.Nodes.D3;
using AstraSW.Modelling.Scene.Templates;
using AstraSW.Modelling.Scene.Templates.D3;
using AstraSW.Modelling.WPF;
using AstraSW.Modelling.WPF.Glyphs;
using AstraSW.Modelling.WPF.Templates;
using AstraSW.Modelling.WPF.ValueControls;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Math.LinearAlgebra.Geometry;
using AstraSW.Math.LinearAlgebra.Geometry.D3;
using AstraSW.UI.WPF;
using AstraSW.UI.WPF.Wizard;
using AstraSW.UI.WPF.ValueControls;
using System.Windows;
using System.Windows.Controls;
using BuildingDesign.Opening.Wizard.Factories;
using Helper = AstraSW.Common.PropertyDefinitions.Helper;

namespace BuildingDesign.Opening.Wizard
{
    public class Data : WizardDataBase
    {
        public Data(ISceneNode<Vector3> wall)
        {
            this.Pages.Add(new PageOneData(wall));
            // Makes the only page the current one.
            Pages.CurrentIndex = 0;
        }

        public override object Result
        {
            get
            {
                // Result needs the first page to be a PageOneData.
                var page1 = this.Pages.First() as PageOneData;
                // Each read of Result calls CreateObject again, so every get returns a new object.
                IOpening result = page1.OpeningFactory.CreateObject() as IOpening;
                result.Name = page1.OpeningName;
                return result;
            }
        }

        public class PageOneData : NotifyPropertyChange
        {
            public static readonly IProperty OpeningNameProperty;
            public static readonly IProperty OpeningFactoryProperty;

            static PageOneData()
            {
                // The string must match the property name exactly, so renaming OpeningName without
                // changing this breaks the lookup.
                OpeningNameProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<PageOneData>("OpeningName");
                AstraSW.Common.Metadata.Name[OpeningNameProperty.Metadata] = Properties.Resources.Opening;

                OpeningFactoryProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<PageOneData>("OpeningFactory");
                AstraSW.Common.Metadata.Name[OpeningFactoryProperty.Metadata] = AstraSW.Modelling.WPF.Properties.Resources.Template;
                // The combo box binds SelectedItem through AssigningEditorBinding, lists
                // AvailableOpeningFactories as its items and shows each item by its Name.
                var editorTemplate = AstraSW.UI.WPF.Helper.CreateTemplate<ComboBox>(
                    ComboBox.SelectedItemProperty, ValueControl.AssigningEditorBinding);
                editorTemplate.VisualTree.SetValue(ItemsControl.ItemsSourceProperty, AvailableOpeningFactories);
                editorTemplate.VisualTree.SetValue(ItemsControl.ItemTemplateProperty, AstraSW.UI.WPF.Helper.CreateTemplate<TextBlock>(
                    TextBlock.TextProperty, "Name"));
                AstraSW.Common.WPF.Metadata.AssigningEditorTemplate[OpeningFactoryProperty.Metadata] = editorTemplate;
            }

            public PageOneData(ISceneNode<Vector3> wall)
            {
                OpeningName = Properties.Resources.NewOpening;
                // First() throws InvalidOperationException when the provider holds no
                // RectangleOpeningFactory.
                OpeningFactory = AvailableOpeningFactories.First();

                var geometryNode = wall as IGeometryNode;
                var wallGeometry = geometryNode == null ? null : geometryNode.Geometry;

                // A node that is not an IGeometryNode and a node whose Geometry is null both end
                // up here.
                if (wallGeometry == null)
                    throw new NullReferenceException();

                // This sets Wall on the shared factory instance returned by the provider. Picking
                // another factory later hands the same Wall and wall segment on to it.
                OpeningFactory.Wall = wallGeometry;
            }

            private string _openingName;
            public string OpeningName
            {
                get { return _openingName; }
                set
                {
                    // For strings, != compares text, so assigning equal text counts as unchanged.
                    SetValue("OpeningName", value != _openingName,
                       value, _openingName, () => _openingName = value);
                }
            }

            private OpeningFactory _openingFactory;
            public OpeningFactory OpeningFactory
            {
                get { return _openingFactory; }
                set
                {
                    // The old factory is passed along so DoOnPropertyChanged can copy its wall
                    // data to the new one.
                    SetValue("OpeningFactory", value != _openingFactory, value, _openingFactory, () => _openingFactory = value);
                }
            }

            private IOpening _opening;
            public IOpening Opening
            {
                get { return _opening; }
                set
                {
                    SetValue("Opening", value != _opening, value, _opening, () => _opening = value);
                }
            }

            /// <summary>
            /// The iterator runs again on each enumeration, so it always reflects the current
            /// factory. It yields the name and factory properties first, then each factory property
            /// as a sub-property of OpeningFactory, then each Opening property.
            /// </summary>
            public IEnumerable<IProperty> AvailableProperties
            {
                get
                {
                    yield return OpeningNameProperty;
                    yield return OpeningFactoryProperty;

                    if (OpeningFactory != null)
                    {
                        foreach (var p in OpeningFactory.AvailableProperties)
                        {
                            yield return AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<PageOneData>("OpeningFactory")
                                .SubProperty(p);
                        }
                    }

                    if (this.Opening != null)
                    {
                        foreach (var p in this.Opening.AvailableProperties)
                        {
                            yield return AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<PageOneData>("Opening")
                                .SubProperty(p);
                        }
                    }
                }
            }

            /// <summary>
            /// Each read queries the provider again and keeps only RectangleOpeningFactory
            /// instances.
            /// </summary>
            public static IEnumerable<RectangleOpeningFactory> AvailableOpeningFactories
            {
                get
                {
                    return FactoryProvider.Instance.Factories
                        .OfType<RectangleOpeningFactory>();
                }
            }

            protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
            {
                base.DoOnPropertyChanged(propertyName, newValue, oldValue);

                if (propertyName == "OpeningFactory")
                {
                    // Data is copied only when both values are non-null. In the constructor the
                    // old value is null, so nothing is copied, and the constructor sets Wall
                    // itself right after.
                    if (oldValue != null && newValue != null)
                    {
                        (newValue as OpeningFactory).Wall = (oldValue as OpeningFactory).Wall;
                        (newValue as OpeningFactory).WallSegmentIndex = (oldValue as OpeningFactory).WallSegmentIndex;
                    }
                    // Signals that AvailableProperties changed, so anything listing it can pick up
                    // the new factory's sub-properties.
                    OnPropertyChanged("AvailableProperties");
                }
            }
        }
    }
}
