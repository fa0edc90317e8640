namespace Core
{
    /// <summary>
    /// How a connection reaches its database: directly over SQL, or through a service.
    /// Standard (a direct connection) is the connection spec's default.
    /// </summary>
    public enum eTransportProtocol
    {
        Standard,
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
