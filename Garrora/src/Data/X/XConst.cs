namespace Garrora.Data.X
{
    /// <summary>
    /// Constants of the X layer. The property extender monikers mark a required property as one of
    /// a parent reached by key (PK) or of a list (List); XBase looks the property up by the name
    /// that follows, so the markers add nothing to it.
    /// </summary>
    public static class XConst
    {
        public const string PropertyExtenderPKMoniker = "";
        public const string PropertyExtenderListMoniker = "";
    }
}
