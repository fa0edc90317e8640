namespace Core
{
    /// <summary>
    /// Why GarroraAES refused to pack or unpack; carried by GarroraAESException.AESError.
    /// </summary>
    public enum eGarroraAESError
    {
        MissingUsage,
        InvalidBase64
    }
}
