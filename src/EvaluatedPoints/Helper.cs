/*
 * Extension helpers for evaluated-points groups. They trigger recalculation of a group's observed
 * value, react to property-change notifications on a group, format a point's observed value as
 * text, and choose a maximum point spacing from a surface size. DoOnPropertyChanged is the
 * dispatcher: depending on the changed property it clears the old observed value, resets the
 * desired value and runs an automatic update. Updates started by the dispatcher are always
 * synchronous.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using AstraSW.Common;
using AstraSW.Common.Collections;
using AstraSW.Common.Factories;
using static AstraSW.Common.Metadata;
using AstraSW.Common.Events;
using AstraSW.Math.Numerics;
using AstraSW.Physics;
using System.ComponentModel;

namespace BuildingDesign.EvaluatedPoints
{
    public static class Helper
    {
        #region Fields ----------------------------------------------------------------------------
        #endregion

        #region Properties ------------------------------------------------------------------------

        public static IEnumerable<IFactory<IEvaluatedPointValue>> AvailablePointsValueFactories
        {
            // Filters all registered factories down to those that produce IEvaluatedPointValue.
            get { return FactoryProvider.Instance.Factories.OfType<IFactory<IEvaluatedPointValue>>(); }
        }

        #endregion

        #region Methods ---------------------------------------------------------------------------
        public static void UpdateValues(this IEvaluatedPointsGroup group, bool async)
        {
            // A group without an observed value is left unchanged; the async flag is passed
            // through to Update.
            group.ObservedValue?.Update(group, async);
        }
        public static void AutoUpdateValues(this IEvaluatedPointsGroup group, bool async)
        {
            if (group.AutoUpdate)
            {
                group.ObservedValue?.Update(group, async);
            }
        }

        public static void DoOnPropertyChanged(this IEvaluatedPointsGroup group, System.ComponentModel.PropertyChangedEventArgs e)
        {
            string id = e.PropertyName;
            // A null or empty property name is ignored here rather than treated as "everything
            // changed".
            if (string.IsNullOrEmpty(id)) return;
            if (id.Equals("ObservedValue"))
            {
                // This branch reads OldValue, which only the AstraSW PropertyChangedEventArgs
                // carries.
                AstraSW.Common.Events.PropertyChangedEventArgs ep = e as AstraSW.Common.Events.PropertyChangedEventArgs;
                IEvaluatedPointValue pValueOld = ep.OldValue as IEvaluatedPointValue;
                // The previous observed value first clears what it set on the group, before the
                // new one computes its desired value and updates.
                if (pValueOld != null) pValueOld.Clear(group, true);

                UpdateDesiredValue(group);
                group.DP.NotifyAvailablePropertiesChanged();
                group.AutoUpdateValues(false);
            }
            else if (id.Equals("Parent"))
            {
                UpdateDesiredValue(group);
                group.AutoUpdateValues(false);
            }
            else if (id.Equals("ObservedValue.NeedsUpdate"))
            {
                // Only a change that leaves NeedsUpdate true starts an update; a notification
                // where the flag is false does nothing.
                if (group.ObservedValue.NeedsUpdate) group.AutoUpdateValues(false);
            }
            else if (id.Equals("AutoUpdate"))
            {
                group.AutoUpdateValues(false);
            }
        }

        public static string TextValue(this EvaluatedPoint point)
        {
            IEvaluatedPointsGroup group = point.Parent as IEvaluatedPointsGroup;
            // A point outside a group, or in a group without an observed value, shows empty text.
            if (group == null || group.ObservedValue == null) return string.Empty;

            object value = point.DP[group.ObservedValue.Property];
            if (value == null) return string.Empty;
            // Two decimals by default, so 3.14159 shows as "3.14"; a NumberFormat entry in the
            // property's metadata overrides this.
            string format = "F2";
            if (group.ObservedValue.Property.Metadata.ContainsKey(NumberFormat.Key))
            {
                format = group.ObservedValue.Property.Metadata[NumberFormat.Key] as string;
            }
            if (value is IFormattable)
            {
                // NaN doubles and floats show as empty text instead of "NaN".
                if ((value is double) && double.IsNaN((double)value)) return string.Empty;
                if ((value is float) && float.IsNaN((float)value)) return string.Empty;
                return (value as IFormattable).ToString(format, null);
            }
            else return value.ToString();

        }
        
        public static void UpdateDesiredValue(this IEvaluatedPointsGroup group)
        {
            if (group.ObservedValue == null) return;
            // The desired value is reset to the observed value's default each time this runs,
            // dropping any earlier setting.
            double value = group.ObservedValue.GetDefaultDesiredValue(group);
            group.ObservedValue.SetDesiredValue(group, value);
        }

        /// <summary>
        /// Picks the spacing from one governing edge. Example: x=3, y=8 gives longer 8 and shorter
        /// 3; 8/3 is about 2.67, which is over 2, so the edge is 3 and the result is 0.6. For x=4,
        /// y=6 the ratio is 1.5, so the edge is 6 and the result is 1.0.
        /// </summary>
        public static double GetStandardMaxPointsDistance(double x, double y)
        {
            double longer = x;
            double shorter = y;
            if (y > x)
            {
                longer = y;
                shorter = x;
            }

            double edge = longer;
            // A zero shorter side makes the ratio infinite and the edge 0; if both sides are 0 the
            // NaN comparison is false and the edge stays 0. Both cases return 0.15.
            if (longer / shorter > 2.0)
            {
                edge = shorter;
            }

            if (edge <= 0.4)
            {
                return 0.15;
            }
            else if (edge <= 1.001)
            {
                return 0.2;
            }
            else if (edge <= 2.001)
            {
                return 0.3;
            }
            else if (edge <= 5.001)
            {
                return 0.6;
            }
            else if (edge <= 10.001)
            {
                return 1.0;
            }
            else if (edge <= 25.001)
            {
                return 2.0;
            }
            else if (edge <= 50.001)
            {
                return 3.0;
            }
            else
            {
                return 5.0;
            }
        }
        #endregion
    }
}
