/*
 * Pairs a description with an IHasCalls object; both are set once in the constructor and exposed
 * read-only, so a call-bearing object can be passed around with its label.
 */
using Garrora.Interfaces;

namespace Garrora.Data
{
    public class CallObjectContainer
    {
        private string _Description = string.Empty;
        private IHasCalls _ObjectWithCalls;


        public string Description { get { return _Description; } }
        public IHasCalls ObjectWithCalls { get { return _ObjectWithCalls; } }

        public CallObjectContainer(string Description, IHasCalls objectWithCalls)
        {
            this._Description = Description;
            this._ObjectWithCalls = objectWithCalls;
        }
    }
}
