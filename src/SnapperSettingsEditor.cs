/*
 * Shows the project editor's snapper settings and working plane geometry as one flat list of
 * properties. Each settings property is wrapped as a sub-property of this control's
 * SnapperSettings property, and each plane property under WorkingPlaneGeometry, so one property
 * editor can show both.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using AstraSW.Common.PropertyDefinitions;
using AstraSW.Math;
using AstraSW.Math.LinearAlgebra;
using BuildingDesign.Project;
using AstraSW.Modelling.Geometry;
using AstraSW.Modelling.WPF.Scene;

namespace BuildingDesign
{
	public class SnapperSettingsEditor : Control
	{
		private ProjectEditor _projectEditor;

		static SnapperSettingsEditor()
		{
			// The default style key points at this type, so the control's template comes from a
			// style keyed by SnapperSettingsEditor.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(SnapperSettingsEditor), new FrameworkPropertyMetadata(typeof(SnapperSettingsEditor)));
		}
		
		public SnapperSettingsEditor(ProjectEditor projectEditor)
		{
			_projectEditor = projectEditor;
		}
		
		// Snapper
		public SnapperSettings<Vector3> SnapperSettings => _projectEditor.Snapper.Settings;
		
		// Working plane
		public IWorkingPlaneGeometry<Vector3> WorkingPlaneGeometry => _projectEditor.SceneEditor.WorkingPlane.Geometry;

		/// <summary>
		/// Both objects are read from the editor each time the list is enumerated, so a replaced
		/// snapper or working plane shows up on the next read; snapper properties come first.
		/// </summary>
		public IEnumerable<IProperty> Properties
		{
			get
			{
				var snapperSettingsProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<SnapperSettingsEditor>(nameof(SnapperSettings));
				var workingPlaneProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<SnapperSettingsEditor>(nameof(WorkingPlaneGeometry));
				foreach (var property in SnapperSettings.AvailableProperties)
				{
					yield return AstraSW.Common.PropertyDefinitions.Helper.SubProperty(snapperSettingsProperty, property);
				}
				foreach (var property in WorkingPlaneGeometry.AvailableProperties)
				{
					yield return AstraSW.Common.PropertyDefinitions.Helper.SubProperty(workingPlaneProperty, property);
				}
			}
		}
	}
}
