namespace Garrora.Data
{
    /// <summary>A required property an object was about to be saved without.</summary>
    public class ValidationError
    {
        public TBase Object { get; private set; }
        public string PropertyName { get; private set; }
        public string FriendlyName { get; private set; }

        public ValidationError(TBase obj, string propertyName, string friendlyName)
        {
            Object = obj;
            PropertyName = propertyName;
            FriendlyName = friendlyName;
        }
    }
}
