// Stand-in for the absent vendor framework: 2D scene nodes (the 2D camera).
using AstraSW.Common.XML;
using AstraSW.Math.LinearAlgebra;

namespace AstraSW.Modelling.Scene.Nodes.D2
{
    public class CameraNode : CameraNode<Vector2>
    {
        private double _scale;

        public CameraNode(double scale)
        {
            _scale = scale;
        }

        protected CameraNode()
        {
        }

        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);
            data.AddValueType(_scale, "Scale");
        }

        public new class Activator : SceneNode<Vector2>.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                return new CameraNode();
            }

            public override void FillProperties(IDeserializationData data, object item)
            {
                base.FillProperties(data, item);
                ((CameraNode)item)._scale = data.GetPropertyValue<double>("Scale", 1.0);
            }
        }
    }
}
