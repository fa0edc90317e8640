namespace Core
{
    /// <summary>
    /// How a connection reaches its database: directly over SQL, or through a service.
    /// </summary>
    public enum eTransportProtocol
    {
        SQL,
        SQLTransport,
        NamedPipes,
        tcpip,
        Http,
        Web,
        WebServices,
        SOAP,
        Soap,
        SoapB
    }
}
