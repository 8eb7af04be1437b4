/*
 * Abstract base for factories that produce IEvaluatedPointsGroup; subclasses pass a name and an
 * optional description.
 */
using AstraSW.Common.Factories;
using BuildingDesign.Properties;

namespace BuildingDesign.EvaluatedPoints
{
    public abstract class EvaluatedPointsGroupFactory : Factory<IEvaluatedPointsGroup>
    {
        protected EvaluatedPointsGroupFactory(string name, string description = null)
            : base(name, description)
        {
        }
    }
}
