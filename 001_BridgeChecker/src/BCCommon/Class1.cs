/*
 * Declares an empty public class with no members in the BCCommon namespace.
 */
namespace BCCommon
{
    public class Class1
    {
    }
}
