/*
 * Base for view modes whose renderer setup is built from a list of switchable items. The item list
 * is watched through RegisterSubChanged. When it reports a change, the viewer collections are
 * cleared and refilled by running the OnEnabled actions of each enabled item, then compiled
 * shaders are applied and viewer-set listeners are notified. Construction, deserialization and
 * cloning each register the list they assign, since a new list object needs its own registration.
 */
using System.Linq;
using AstraSW.Common;
using AstraSW.Common.Collections;
using AstraSW.Common.Events;
using AstraSW.Common.XML;
using AstraSW.Math.Geometry;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Modelling.Scene;
using AstraSW.Modelling.Scene.Intersections;
using AstraSW.Modelling.Scene.Lights;
using AstraSW.Modelling.Scene.Materials;
using AstraSW.Modelling.Scene.Nodes;
using AstraSW.Modelling.Scene.Transformations;
using AstraSW.Modelling.Scene.Viewers;
using System;
using AstraSW.Lighting.Scene.Viewers;
using BuildingDesign.CAD;

namespace BuildingDesign.Project.ViewMode
{
    public abstract class ViewMode<V> : SceneViewMode<V>
        where V : struct, IVector<V, double>
    {
        private NotifyChangeList<ViewModeItem<V>> _viewModeItems;

        protected ViewMode(NotifyChangeList<ViewModeItem<V>> viewModeItems, IMaterial<V> defaultMaterial, TextMaterial<V> selectingTextMaterial = null, TextMaterial<V> highlightingTextMaterial = null)
            : base(defaultMaterial, selectingTextMaterial, highlightingTextMaterial)
        {
            ValidationHelper.ValidateNonNullArgument(viewModeItems, "viewModeItems");

            _viewModeItems = viewModeItems;

            RegisterSubChanged(true, _viewModeItems, "ModeItems");
        }

        /// <summary>
        /// Leaves the item list unset; the Activator assigns and registers it during
        /// deserialization.
        /// </summary>
        protected ViewMode()
            : base()
        {

        }

        public class Activator : SceneViewMode<V>.Activator
        {
            public override void FillProperties(IDeserializationData data, object item)
            {
                base.FillProperties(data, item);

                var viewMode = item as ViewMode<V>;

                viewMode._viewModeItems = (NotifyChangeList<ViewModeItem<V>>)data.GetPropertyValue("ViewModeItems");

                viewMode.RegisterSubChanged(true, viewMode._viewModeItems, "ModeItems");
            }
        }

        /// <summary>
        /// Static fields of a generic class are separate for each V, so each vector type has its
        /// own list.
        /// </summary>
        public static readonly NotifyChangeList<ViewModeItem<V>> AvailableViewModeItems = new NotifyChangeList<ViewModeItem<V>>(false);

        public NotifyChangeList<ViewModeItem<V>> ViewModeItems
        {
            get
            {
                return _viewModeItems;
            }
        }

        /// <summary>
        /// Disables every item, then enables those whose ids are given, all while notifications are
        /// suppressed. OnItemsReset is called once afterwards, with the flags already in their
        /// final state. For ids "A" and "C" on items A, B and C, only A and C end enabled.
        /// </summary>
        public void SetEnableModeItems(params string[] ids)
        {
            using (_viewModeItems.SuppressChangeNotifications())
            {
                foreach (var viewModeItem in _viewModeItems)
                {
                    viewModeItem.IsEnabled = false;
                }

                foreach (var id in ids)
                {
                    Enable(id);
                }
            }

            _viewModeItems.OnItemsReset();
        }

        public void Enable(string id)
        {
            // The id must match an item: for an unknown id FirstOrDefault returns null and the
            // assignment throws. With duplicate ids only the first match changes.
            ViewModeItems.FirstOrDefault(i => i.Id == id).IsEnabled = true;
        }

        public void Disable(string id)
        {            
            ViewModeItems.FirstOrDefault(i => i.Id == id).IsEnabled = false;
        }

        public bool IsEnabled(string id)
        {
            // Unknown ids give false; with duplicate ids, any enabled match gives true.
            return ViewModeItems.Any(i => i.Id.Equals(id) && i.IsEnabled);
        }

        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);

            data.AddArray(_viewModeItems, "ViewModeItems", false);
        }

        protected virtual void ReCreateViewMode()
        {
            // The collections are emptied first so the OnEnabled actions below start from an empty
            // viewer set instead of adding to the previous one.
            ClearSuitabilities();

            NodeViewers.Clear();
            GeometryViewers.Clear();
            BrushViewers.Clear();

            var enabledItems = _viewModeItems.Where(i => i.IsEnabled);

            foreach (var item in enabledItems)
            {
                foreach (var onExecute in item.OnEnabled)
                {
                    onExecute(this);
                }
            }
        }

        protected virtual void ClearSuitabilities()
        {

        }

        protected override void OnSubChanged(object sender, EventArgs e, object data)
        {
            base.OnSubChanged(sender, e, data);

            if (ReferenceEquals(sender, _viewModeItems))
            {
                ReCreateViewMode();

                Helper.UseCompiledShaders(this);

                NotifyViewerSetsChanged();
            }
        }

        protected override object DoClone()
        {
            var viewMode = base.DoClone() as ViewMode<V>;

            // The copy gets its own list object and registration, so changes to its list rebuild
            // only the copy.
            viewMode._viewModeItems = _viewModeItems.Clone() as NotifyChangeList<ViewModeItem<V>>;

            viewMode.RegisterSubChanged(true, viewMode._viewModeItems, "ModeItems");

            return viewMode;
        }
    }
}
