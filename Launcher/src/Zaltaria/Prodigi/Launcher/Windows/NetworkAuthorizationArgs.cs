using Tenduke.Client.Authorization;
using Zaltaria.Prodigi.ProdigiCommon.Models.Networking.Enums;

namespace Zaltaria.Prodigi.Launcher.Windows;
/// <summary>
/// Authorization-code grant arguments that also carry network quality and the invitation and
/// activation addresses for licence sign-in.
/// </summary>
public sealed class NetworkAuthorizationArgs : AuthorizationCodeGrantArgs
{
  private NetworkQuality _networkQuality;
  /// <summary>
  /// The strings start empty rather than null, so the getters never return null unless a setter is
  /// given null.
  /// </summary>
  private string _invitationUri = string.Empty;
  private string _activationUri = string.Empty;
  public
  NetworkAuthorizationArgs()
  {
  }


  public NetworkQuality GetNetworkQuality()
  {
    return _networkQuality;
  }

  public void SetNetworkQuality(NetworkQuality value)
  {
    _networkQuality = value;
  }

  public string GetInvitationUri()
  {
    return _invitationUri;
  }

  public void SetInvitationUri(string value)
  {
    _invitationUri = value;
  }

  public string GetActivationUri()
  {
    return _activationUri;
  }

  public void SetActivationUri(string value)
  {
    _activationUri = value;
  }
}
