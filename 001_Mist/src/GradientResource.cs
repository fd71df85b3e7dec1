/*
 * A data resource that wraps a Gradient sampler, stored under the member name "Gradient" with an
 * empty Gradient as the default.
 */
using Microsoft.Xna.Framework;

namespace Mist
{
    public class GradientResource : DirectDataResource
    {
        [Property]
        public Gradient Sampler = new Gradient();

        public override void Serialize(SerialStream serializer)
        {
            serializer.Member("Gradient", ref Sampler, new Gradient());
        }
    }
}
