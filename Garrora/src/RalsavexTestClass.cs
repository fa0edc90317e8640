/*
 * Declares an internal class whose only member is an empty constructor.
 */
namespace Garrora
{
    class RalsavexTestClass
    {
        public RalsavexTestClass()
        {
        }
    }
}
