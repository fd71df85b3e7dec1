/*
 * Creates the options space from a required asset when the activity starts, and keeps it for
 * Options.GetOptions.
 */
using System.IO;

namespace Mist
{
    public class OptionsLoader : ActivityComponent
    {
        public Space OptionsSpace;

        public override void Initialize()
        {
            base.Initialize();

            var spaceHandle = Engine.Get<Assets>().LoadRequiredResource<CloneableResource<Space>>("Options\\Options.space");
            OptionsSpace = Activity.Create(spaceHandle);
        }
    }
}
