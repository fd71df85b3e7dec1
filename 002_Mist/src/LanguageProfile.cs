/*
 * Holds the delimiters written around generic type arguments.
 */
namespace Mist
{
    public class LanguageProfile
    {
        public string GenericBegin = "<";
        public string GenericEnd = ">";
    }
}
