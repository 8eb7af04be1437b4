using AstraSW.Common;
using AstraSW.Common.Collections;
using AstraSW.Common.PropertyDefinitions;
using AstraSW.Common.XML;

namespace BuildingDesign.EvaluatedPoints
{
    // This interface represents a settable value defined for an evaluated point group,
    // which can be assigned to an evaluated point by using DynamicProperties that also
    // can be saved as properties in suites reports
    public interface IEvaluatedPointValue : ISerializable, IHaveAvailableProperties
    {
        string Id { get; }
        string Name { get; }
        DynamicProperty Property { get; }
        EvaluatedPointValueMaterial Material { get; }
        NotifyChangeList<double> IsoValues { get; }
        double[] DefaultIsoValues { get; }
        bool NeedsUpdate { get; }

        /// <summary>
        /// Desired, minimum, maximum and middle values are kept per group, so one value object can
        /// serve several groups with different limits.
        /// </summary>
        void SetDesiredValue(IEvaluatedPointsGroup group, double value);
        double GetDesiredValue(IEvaluatedPointsGroup group);
        void SetMinValue(IEvaluatedPointsGroup group, double value);
        double GetMinValue(IEvaluatedPointsGroup group);
        void SetMaxValue(IEvaluatedPointsGroup group, double value);
        double GetMaxValue(IEvaluatedPointsGroup group);
        void SetMidValue(IEvaluatedPointsGroup group, double value);
        double GetMidValue(IEvaluatedPointsGroup group);
        /// <summary>
        /// Fallback used when a group has no desired value set.
        /// </summary>
        double GetDefaultDesiredValue(IEvaluatedPointsGroup group);
        /// <summary>
        /// The flag chooses whether recalculation for the group runs asynchronously.
        /// </summary>
        void Update(IEvaluatedPointsGroup group, bool async);
        /// <summary>
        /// The flag chooses whether the desired value is also reset, or only the computed results
        /// are cleared.
        /// </summary>
        void Clear(IEvaluatedPointsGroup group, bool clearDesiredValue);
    }
}
