/*
 * Shows a 3D transformation as a flow-document table of at most two rows: an optional offset row
 * and a row of three rotation angles. Each value is converted to its display unit, and that unit
 * is appended to the last cell. Both dependency properties share one change callback, so setting
 * either rebuilds the rows; a null or identity transformation leaves the table empty.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Documents;

using AstraSW.Common;
using AstraSW.Common.Qualities;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Math.WPF;
using AstraSW.Physics.Qualities;
using AstraSW.UI.WPF.Reports;

namespace BuildingDesign.Report
{
    /// <summary>
    /// Represents a table for 3D transformation.
    /// </summary>
    public class TransformationViewer : Table
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of <see cref="TransformationViewer"/>.
        /// </summary>
        public TransformationViewer()
        {
            // Zeroes all four margins so the table takes no extra space around it in the report.
            Margin = new Thickness();

            // One column per cell: every row built below adds exactly three cells.
            Columns.Add(new TableColumn());
            Columns.Add(new TableColumn());
            Columns.Add(new TableColumn());
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets/Sets the 3D transformation to be shown.
        /// </summary>
        public ITransformation<Vector3, double> Transformation
        {
            get { return (ITransformation<Vector3, double>)GetValue(TransformationProperty); }
            set { SetValue(TransformationProperty, value); }
        }

        /// <summary>
        /// Gets/Sets whether or not the offset is show.
        /// </summary>
        public bool ShowOffset
        {
            get { return (bool)GetValue(ShowOffsetProperty); }
            set { SetValue(ShowOffsetProperty, value); }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Rebuilds the whole row group from scratch; it is called when Transformation or
        /// ShowOffset changes.
        /// </summary>
        private void RegenerateContent()
        {
            // A null or identity transformation clears any earlier rows and shows nothing, rather
            // than a row of zeros.
            if (Transformation == null || Transformation.IsIdentity)
            {
                RowGroups.Clear();
                return;
            }

            TransformationD3 t3 = Transformation.ToTransformationD3();
            TableRowGroup rowGroup = new TableRowGroup();

            if (ShowOffset)
            {
                Vector3 vector = t3.Offset;

                // The offset is passed through the CAD rotation by reference before display, so
                // the shown components are those of the rotated vector, not of t3.Offset itself.
                BuildingDesignInitialization.FromCadRotation.TransformPoint(ref vector);

                // Uses the unit chosen for the offset X1 field elsewhere; when none is set, the
                // values stay in metres.
                IQuality quality = PropertiesTable.DisplayQuality(TransformationD3ViewModel.OffsetX1IProperty, SI.Base.Meter, null);
                if (quality == null)
                    quality = SI.Base.Meter;

                TableRow row = new TableRow();
                // Values are held in metres and converted to the display unit, e.g. 0.25 shown in
                // centimetres becomes 25, then formatted with the shared number format and the
                // current culture.
                row.Cells.Add(new TableCell(new Paragraph(new Run(vector.X1.Convert<double>(SI.Base.Meter, quality).ToString(BuildingDesign.Helper.NumberStringFormat, CultureInfo.CurrentCulture)))));
                row.Cells.Add(new TableCell(new Paragraph(new Run(vector.X2.Convert<double>(SI.Base.Meter, quality).ToString(BuildingDesign.Helper.NumberStringFormat, CultureInfo.CurrentCulture)))));
                // Only the last cell carries the unit shortcut, so the row reads like 1 2 3 m.
                row.Cells.Add(new TableCell(new Paragraph(new Run((vector.X3.Convert<double>(SI.Base.Meter, quality)).ToString(BuildingDesign.Helper.NumberStringFormat, CultureInfo.CurrentCulture) + " " + quality.Shortcut))));
                rowGroup.Rows.Add(row);
            }

            // Angles follow the same pattern and fall back to radians when no display unit is
            // configured.
            IQuality angleQuality = PropertiesTable.DisplayQuality(TransformationD3ViewModel.AngleX1IProperty, SI.Derived.Radian, null);
            if (angleQuality == null)
                angleQuality = SI.Derived.Radian;

            {
                TableRow row = new TableRow();
                row.Cells.Add(new TableCell(new Paragraph(new Run((t3.AngleX1.Convert<double>(SI.Derived.Radian, angleQuality)).ToString(BuildingDesign.Helper.NumberStringFormat, CultureInfo.CurrentCulture)))));
                row.Cells.Add(new TableCell(new Paragraph(new Run((t3.AngleX3.Convert<double>(SI.Derived.Radian, angleQuality)).ToString(BuildingDesign.Helper.NumberStringFormat, CultureInfo.CurrentCulture)))));
                row.Cells.Add(new TableCell(new Paragraph(new Run((t3.AngleX2.Convert<double>(SI.Derived.Radian, angleQuality)).ToString(BuildingDesign.Helper.NumberStringFormat, CultureInfo.CurrentCulture) + " " + angleQuality.Shortcut))));
                rowGroup.Rows.Add(row);
            }

            // The whole new group is built before the old one is cleared, which leaves exactly one
            // row group in the table.
            RowGroups.Clear();
            RowGroups.Add(rowGroup);
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Registered as the change callback of Transformation and ShowOffset.
        /// </summary>
        private static void OnTransformationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as TransformationViewer).RegenerateContent();
        }
        #endregion

        #region Declarations

        /// <summary>
        /// The default is null, so a fresh viewer shows an empty table until a transformation is
        /// set.
        /// </summary>
        public static readonly DependencyProperty TransformationProperty =
            DependencyProperty.Register("Transformation", typeof(ITransformation<Vector3, double>), typeof(TransformationViewer), new PropertyMetadata(null, OnTransformationChanged));
        /// <summary>
        /// ShowOffset defaults to true and shares the change callback, so toggling it alone
        /// rebuilds the rows.
        /// </summary>
        public static readonly DependencyProperty ShowOffsetProperty = DependencyProperty.Register("ShowOffset", typeof(bool), typeof(TransformationViewer), new PropertyMetadata(true, OnTransformationChanged));
        #endregion
    }
}
