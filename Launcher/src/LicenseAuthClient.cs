/*
 * Runs the launcher's license authorization against a gRPC license service and a local session
 * object. The constructor builds a configuration from the app configuration and the session's
 * token, then initializes the session with it; FinalizeInitAsync then initializes the service
 * client with the same configuration, but only after confirming the service answers.
 * AuthorizeAsync asks the service for the current authorization state and routes to
 * re-authentication, online validation or offline acceptance, while ActivateAsync activates the
 * session with a fresh public key. Each path that ends in a valid license starts the service's
 * verification timer, and progress text goes to the caller through the status callback.
 */
#nullable enable
using ClosedXML.Report.Utils;
using Zaltaria.Prodigi.Launcher.Models.LMS;
using Zaltaria.Prodigi.Launcher.Service.Interfaces;
using Zaltaria.Prodigi.ProdigiCommon.DataContracts.Tenduke.Auth;
using Zaltaria.Prodigi.ProdigiCommon.Extensions;
using Zaltaria.Prodigi.ProdigiCommon.Helpers;
using Zaltaria.Prodigi.ProdigiCommon.Models;
using Zaltaria.Prodigi.ProdigiCommon.Models.Auth;
using Zaltaria.Prodigi.ProdigiCommon.Models.Networking.Enums;
using Zaltaria.Prodigi.ProdigiCommon.Models.Web.Auth;
using Zaltaria.Prodigi.ProdigiCommon.Service.Clients;
using Zaltaria.Prodigi.ProdigiCommon.Service.Interfaces;
using Zaltaria.Prodigi.ProdigiCommon.Wrappers.Systems;
using Microsoft.Extensions.Configuration;
using System;
using System.Security.Cryptography;
using System.Threading.Tasks;

public sealed class LicenseAuthClient : ILauncherAuthClient, IAuthClient
{
    private readonly IProdigiLicenseAuthServiceClient _licenseAuthClient;
    private readonly IOperatingSystemControllers _osControllers;
    private readonly TendukeConfiguration _tendukeConfiguration;
    private readonly ITendukeSession _tendukeSession;

    public LicenseAuthClient(IProdigiLicenseAuthServiceClient licenseAuthClient, IOperatingSystemControllers osControllers,
        ITendukeSession tendukeSession, IConfiguration configuration)
    {
        _licenseAuthClient = licenseAuthClient;
        _osControllers = osControllers;
        _tendukeSession = tendukeSession;

        // The token is read from the session before the session is initialized, and the
        // configuration built from it is the one later passed to the service in FinalizeInitAsync.
        _tendukeConfiguration = new(configuration, _tendukeSession.GetSessionToken());
        _tendukeSession.Initialize(_tendukeConfiguration);
    }

    public async Task FinalizeInitAsync()
    {
        // Throwing here stops callers from using a service client that was never initialized.
        if (await GrpcHelper.IsGrpcServiceAlive(_licenseAuthClient))
        {
            await _licenseAuthClient.InitializeAsync(_tendukeConfiguration);
        }
        else
        {
            throw new InvalidOperationException($"{nameof(IProdigiLicenseAuthServiceClient)} not alive");
        }
    }

    public async Task<LicenseAuthorizationResponse> AuthorizeAsync(AuthenticationProgressDelegate showStatusMessageCallback, string? onlineMessageOverride = null, bool reportValidationStart = true)
    {
        if (reportValidationStart)
        {
            await showStatusMessageCallback(Zaltaria.Resources.Common.authentication_validation, true);
        }

        AuthorizationResponse authorizationResponse = await _licenseAuthClient.IsAuthorizedAsync();
        // TokenValidOffline skips the online token and license checks, and TokenError or any
        // unlisted state returns RequiresActivation without another call to the service.
        LicenseAuthorizationResponse authResult = authorizationResponse.State switch
        {
            AuthorizationState.TokenValid => await PerformLicenseAndTokenValidationAsync(showStatusMessageCallback, authorizationResponse),
            AuthorizationState.TokenValidOffline => await LicenseValidationStepAsync(showStatusMessageCallback, authorizationResponse),
            AuthorizationState.TokenRefreshRequiredCheckOnline => await PerformLicenseAndTokenValidationAsync(showStatusMessageCallback, authorizationResponse),
            AuthorizationState.AttemptReauthentication => await PerformLicenseAndTokenValidationAsync(showStatusMessageCallback, authorizationResponse),
            AuthorizationState.TokenError => new(LicenseAuthState.RequiresActivation),
            _ => new(LicenseAuthState.RequiresActivation)
        };
        return authResult;
    }

    public async Task<LicenseAuthorizationResponse> ActivateAsync(ActivationInfo activationInfo, NetworkQuality networkQualityStatus)
    {
        RSA? pubKey = await _licenseAuthClient.GetRsaPublicKeyAsync(networkQualityStatus);
        // Without a key the session cannot be activated, so the caller is told to activate again,
        // along with the network quality that was used.
        if (pubKey is null)
        {
            return new(LicenseAuthState.RequiresActivation, networkQualityStatus);
        }

        _tendukeSession.Activate(pubKey, activationInfo, networkQualityStatus);

        // The session reports its own result after Activate, and that result decides whether the
        // service gets a token at all.
        if (!_tendukeSession.IsActivated())
        {
            return new(LicenseAuthState.ActivationFailed);
        }

        // The session's new token, serialized, is sent to the service before the license check, so
        // the check runs against it; a missing token is sent as null.
        await _licenseAuthClient.UpdateAuthTokenAsync(_tendukeSession.AuthToken?.SerializeAuthToken());

        LicenseAuthorizationResponse result = await _licenseAuthClient.IsLicenseValidAsync(true);
        if (result.IsValid)
        {
            await _licenseAuthClient.StartVerificationTimerAsync();
        }
        return result;
    }

    private async Task<LicenseAuthorizationResponse> PerformLicenseAndTokenValidationAsync(AuthenticationProgressDelegate showStatusMessageCallback, AuthorizationResponse authorizationResponse)
    {
        // The low-quality tag is stripped from the resource text so it can be shown as a plain
        // message.
        string message = Zaltaria.Resources.Launcher.login_with_bad_network_quality.DisplayString.ReplaceFirst(Zaltaria.Prodigi.Launcher.Constants.LQTag, string.Empty);

        // The session is refreshed for AttemptReauthentication with any quality, or for
        // TokenRefreshRequiredCheckOnline only when quality is Low; TokenValid never enters this
        // block.
        if (authorizationResponse.State == AuthorizationState.AttemptReauthentication || (authorizationResponse.State == AuthorizationState.TokenRefreshRequiredCheckOnline && authorizationResponse.NetworkQuality == NetworkQuality.Low))
        {
            // Within this block only AttemptReauthentication can have Poor quality, because the
            // other entry case requires Low.
            if (authorizationResponse.NetworkQuality == NetworkQuality.Poor)
            {
                // The callback is not awaited, so fetching the key starts while the message is
                // shown.
                _ = showStatusMessageCallback(message, true);
            }

            RSA? pubKey = await _licenseAuthClient.GetRsaPublicKeyAsync(authorizationResponse.NetworkQuality);
            if (pubKey is null)
            {
                await showStatusMessageCallback(Zaltaria.Resources.Launcher.authentication_timeout.DisplayString.ReplaceFirst(Zaltaria.Prodigi.Launcher.Constants.LQTag, string.Empty), true);
                return new(LicenseAuthState.RequiresActivation, authorizationResponse.NetworkQuality);
            }

            _tendukeSession.ConfigureNetwork(pubKey, authorizationResponse.NetworkQuality);
            _osControllers.SystemKeyboards.CloseTouchKeyboard();

            // A session that is still not activated after ConfigureNetwork ends the flow as
            // TokenRefreshFailed, and the service never receives a token.
            if (!_tendukeSession.IsActivated())
            {
                await showStatusMessageCallback(Zaltaria.Resources.Common.authentication_failure, true);
                return new(LicenseAuthState.TokenRefreshFailed);
            }

            await _licenseAuthClient.UpdateAuthTokenAsync(_tendukeSession.AuthToken?.SerializeAuthToken());
        }

        // A refresh-required state with Poor quality skips re-authentication entirely and only
        // warns before validation.
        if (authorizationResponse.State == AuthorizationState.TokenRefreshRequiredCheckOnline && authorizationResponse.NetworkQuality == NetworkQuality.Poor)
        {
            _ = showStatusMessageCallback(message, true);
        }

        // The flag is true for AttemptReauthentication, or for TokenRefreshRequiredCheckOnline
        // with Poor quality; TokenValid, and a refresh with Low quality, pass false.
        LicenseAuthorizationResponse result =
            await _licenseAuthClient.IsLicenseValidAsync(authorizationResponse.State == AuthorizationState.AttemptReauthentication ||
                (authorizationResponse.State == AuthorizationState.TokenRefreshRequiredCheckOnline && authorizationResponse.NetworkQuality == NetworkQuality.Poor));

        if (!result.IsValid)
        {
            // Only LicenseBlockedByAdmin gets its own message; every other invalid state shows the
            // generic validation failure.
            await showStatusMessageCallback(result.AuthState == LicenseAuthState.LicenseBlockedByAdmin
                ? Zaltaria.Resources.Common.license_blocked_by_admin
                : Zaltaria.Resources.Common.license_validation_failure, true);
            return result;
        }

        // The timer starts only after a successful check, matching ActivateAsync.
        await _licenseAuthClient.StartVerificationTimerAsync();
        return result;
    }

    private async Task<LicenseAuthorizationResponse> LicenseValidationStepAsync(AuthenticationProgressDelegate showStatusMessageCallback, AuthorizationResponse authorizationResponse)
    {
        if (authorizationResponse.State == AuthorizationState.TokenRefreshRequiredCheckOnline)
        {
            await showStatusMessageCallback(Zaltaria.Resources.Common.license_validation_failure, true);
            return new(LicenseAuthState.RequiresActivation);
        }

        // This path reports Valid and starts the timer without asking the service whether the
        // license is valid.
        await _licenseAuthClient.StartVerificationTimerAsync();
        return new(LicenseAuthState.Valid);
    }
}
