/*
 * Supplies CustomEvaluatedPointsGroup objects to factory lists: each CreateObject call returns a
 * new group from CustomEvaluatedPointsGroup.CreateInitialized.
 */
namespace BuildingDesign.EvaluatedPoints
{
    using BuildingDesign.Properties;

    public class CustomEvaluatedPointsGroupFactory : EvaluatedPointsGroupFactory
    {
        public CustomEvaluatedPointsGroupFactory()
            : base( Resources.CustomEvaluatedPointsGroup, null )
        { }

        public override IEvaluatedPointsGroup CreateObject()
        {
            return CustomEvaluatedPointsGroup.CreateInitialized();
        }
    }
}
