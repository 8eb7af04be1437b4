/*
 * Factory for grid evaluated point groups. It passes the GridEvaluatedPointsGroup resource string
 * and null to the base constructor, and CreateObject returns the result of
 * GridEvaluatedPointsGroup.CreateInitialized.
 */
using System.Windows.Controls;
using AstraSW.Common.XML;
using AstraSW.Common;
using AstraSW.Common.Documents;
using BuildingDesign.Project;
using BuildingDesign.Properties;

namespace BuildingDesign.EvaluatedPoints
{
    public class GridEvaluatedPointsGroupFactory : EvaluatedPointsGroupFactory
    {
        #region Class methods

        public GridEvaluatedPointsGroupFactory()
            : base(Resources.GridEvaluatedPointsGroup, null)
        { }

        public override IEvaluatedPointsGroup CreateObject()
        {
            return GridEvaluatedPointsGroup.CreateInitialized();
        }

        #endregion
    }
}
