/*
 * Carries the Editor handed to every Tool constructor.
 */
namespace Mist
{
    public class ToolInfo
    {
        public Editor Editor;
    }
}
