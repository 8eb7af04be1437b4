/*
 * A named, described saved scene view that holds a camera, a print flag, weakly referenced hidden
 * nodes and the ids of enabled view modes, and serializes all of them. The static constructor
 * registers Print as an extra property, and AvailableProperties adds it to the base list. The
 * nested Activator rebuilds a view in two steps. CreateObject makes an empty instance, then
 * FillProperties writes the fields directly and restores both lists. When no view modes were
 * stored, it falls back to three default ids.
 */
using AstraSW.Common;
using AstraSW.Common.Paths;
using AstraSW.Common.Properties.System;
using AstraSW.Common.PropertyDefinitions;
using AstraSW.Common.XML;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Modelling.Print.Settings.Base;
using AstraSW.Modelling.Scene.Nodes;
using AstraSW.Modelling.Scene.Viewers;
using AstraSW.UI.WPF;
using AstraSW.UI.WPF.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace BuildingDesign
{
	public class UserSceneView : NameDescription
    {
        public static readonly IProperty PrintProperty;
        private CameraNode<Vector3> _camera;
        /// <summary>
        /// Weak references do not keep the scene nodes alive; InvisibleNodes filters out collected
        /// targets.
        /// </summary>
        private IList<WeakReference> _invisibleNodes;
        private IList<string> _enabledViewModes;
        private bool _print;

		static UserSceneView()
		{
            PrintProperty  = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<UserSceneView>(nameof(Print), true);
            Metadata.Name[PrintProperty.Metadata] = Resources.ReportPrint_PrintCommand;
            Metadata.IsReadOnly[PrintProperty.Metadata] = false;
            Metadata.IsReadOnlyValue[PrintProperty.Metadata] = true;
            Metadata.IsReadOnlyValueAccess[PrintProperty.Metadata] = false;
		}

		public UserSceneView()
		{
			_invisibleNodes = new List<WeakReference>();
            _enabledViewModes = new List<string>();
		}

		[Category(PropertyCategory.UniquePath)]
		[DisplayName(PropertyEditorText.Print)]
		public bool Print
		{
			get
			{
				return _print;
			}
			set
            {
				SetValue(nameof(Print), _print != value, value, _print, () => _print = value);
			}
		}

		[Category(PropertyCategory.Common)]
		[DisplayName(PropertyEditorText.SceneViewer_Camera)]
		public CameraNode<Vector3> Camera 
		{ 
			get
			{ 
				return _camera; 
			}
			set
			{ 
				SetValue(nameof(Camera), _camera != value, value, _camera, () => _camera = value); 
			}
		}

		public IEnumerable<ISceneNode<Vector3>> InvisibleNodes
		{ 
			get 
			{ 
				// Re-evaluated on every enumeration: collected targets are skipped, and the
				// as-cast plus null check drops any target that is not a Vector3 scene node.
				return _invisibleNodes.Where(wr => wr.IsAlive).Select(wr => wr.Target as ISceneNode<Vector3>).Where(n => n != null); 
			}
		}

        public IEnumerable<string> EnabledViewModeItems
        {
            get
            {
                return _enabledViewModes; 
            }
        }

        public override IEnumerable<IProperty> AvailableProperties
        {
            get
            {
                // Appends the static PrintProperty so Print appears alongside the base properties.
                return base.AvailableProperties.Concat(new[] { PrintProperty });
            }
        }

        public void SetInvisibleNodes(IEnumerable<ISceneNode<Vector3>> sceneNodes)
		{
			// Replaces rather than merges; an empty sequence leaves no hidden nodes.
			_invisibleNodes.Clear();
			foreach(var sn in sceneNodes)
            {
				_invisibleNodes.Add(new WeakReference(sn));
            }
        }

        public void SetEnabledViewModeItems(IEnumerable<string> viewModeItems)
        {
            _enabledViewModes.Clear();
            AstraSW.Common.Collections.Helper.Add(_enabledViewModes, viewModeItems);
        }

        #region ISerializable Members

        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);
            data.AddValueType(Print, nameof(Print));
            data.Add(Camera, nameof(Camera));
            // Only nodes still alive are written; the key matches the one FillProperties reads
            // back.
            data.AddArray(InvisibleNodes.ToArray(), "_invisibleNodes");
            data.AddArray(_enabledViewModes, "_enabledViewModes");
        }

        public class Activator : NameDescription.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                return new UserSceneView();
            }

            public override void FillProperties(IDeserializationData data, object item)
            {
                base.FillProperties(data, item);
                var userView = item as UserSceneView;
                // Fields are assigned directly, so the property setters and their SetValue calls
                // are not used while loading.
                userView._camera = (CameraNode<Vector3>)data.GetPropertyValue(nameof(UserSceneView.Camera));
                userView._print = (bool)data.GetPropertyValue(nameof(UserSceneView.Print));
                // Both lists are read with a null default, so data stored without them still
                // loads.
                IEnumerable<ISceneNode<Vector3>> invisibleNodes = data.GetPropertyValue<IEnumerable<ISceneNode<Vector3>>>("_invisibleNodes", null);
                if (invisibleNodes != null)
                {
                    userView.SetInvisibleNodes(invisibleNodes);
                }
                IEnumerable<string> enabledViewMode = data.GetPropertyValue<IEnumerable<string>>("_enabledViewModes", null);
                if (enabledViewMode != null)
                {
                    userView.SetEnabledViewModeItems(enabledViewMode);
                }
                else
                {
                    // With no stored view-mode list, these three ids become the enabled set.
                    userView.SetEnabledViewModeItems(new[] { "ViewFilledGeometry", "ViewWireGeometry", "ViewIllumination" });
                }
			}
        }
        #endregion
    }
}
