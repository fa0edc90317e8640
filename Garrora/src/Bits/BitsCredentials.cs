namespace Garrora.Bits
{
  /// <summary>
  /// Specifies the authentication credentials associated with a BITS job.
  /// </summary>
  public class BitsCredentials
  {
    private AuthenticationScheme authenticationScheme;

    private AuthenticationTarget authenticationTarget;

    /// <summary>
    /// Neither value is checked. Null is stored as given.
    /// </summary>
    private string userName;

    /// <summary>
    /// Kept as a plain string for as long as this object lives.
    /// </summary>
    private string password;

    /// <summary>
    /// Authentication scheme (see AuthenticationScheme).
    /// </summary>
    public AuthenticationScheme AuthenticationScheme
    {
      get
      {
        return this.authenticationScheme;
      }

      set
      {
        this.authenticationScheme = value;
      }
    }

    /// <summary>
    /// The target of the authentication – either the proxy server or the origin server (see AuthenticationTarget).
    /// </summary>
    public AuthenticationTarget AuthenticationTarget
    {
      get
      {
        return this.authenticationTarget;
      }

      set
      {
        this.authenticationTarget = value;
      }
    }

    /// <summary>
    /// User name.
    /// </summary>
    public string UserName
    {
      get
      {
        return this.userName;
      }

      set
      {
        this.userName = value;
      }
    }

    /// <summary>
    /// Password.
    /// </summary>
    public string Password
    {
      get
      {
        return this.password;
      }

      set
      {
        this.password = value;
      }
    }
  }
}
