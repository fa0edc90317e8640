/*
 * Declares a parameterless StartSpellchecker call that returns nothing.
 */
namespace Garrora.Interfaces
{
    public interface ICanSpellcheck
    {
        void StartSpellchecker();
    }
}
