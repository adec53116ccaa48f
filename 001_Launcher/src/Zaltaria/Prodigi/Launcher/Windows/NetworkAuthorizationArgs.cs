using Tenduke.Client.Authorization;
using Zaltaria.Prodigi.ProdigiCommon.Models.Networking.Enums;

namespace Zaltaria.Prodigi.Launcher.Windows;
/// <summary>
/// Authorization-code grant arguments that also carry network quality and an access tag for licence
/// sign-in.
/// </summary>
public sealed class NetworkAuthorizationArgs : AuthorizationCodeGrantArgs
{
  private NetworkQuality _networkQuality;
  /// <summary>
  /// The strings start empty rather than null, so the getters never return null unless a setter is
  /// given null.
  /// </summary>
  private string _authorizationCode = string.Empty;
  private string _accessTag = string.Empty;
  public
  NetworkAuthorizationArgs()
  {
  }


  public NetworkQuality GetMaximumNetworkQuality()
  {
    return _networkQuality;
  }

  public void SetNetworkQuality(NetworkQuality value)
  {
    _networkQuality = value;
  }

  public string GetAuthorizationCode()
  {
    return _authorizationCode;
  }

  public void SetAuthorizationCode(string value)
  {
    _authorizationCode = value;
  }

  public string GetAccessTag()
  {
    return _accessTag;
  }

  public void SetAccessTag(string value)
  {
    _accessTag = value;
  }
}
