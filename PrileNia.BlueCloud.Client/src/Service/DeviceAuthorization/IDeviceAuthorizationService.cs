/*
 * Contract for device authorization: obtaining a passcode, device sign-in, and granting, revoking
 * or checking access to a device. Every call takes a ServiceContext and a dedicated parameter
 * object, and reports through result and error callbacks.
 */
using PrileNia.BlueCloud.Client.Model;
using PrileNia.BlueCloud.Client.Model.DeviceAuthorization;

namespace PrileNia.BlueCloud.Client.Service.DeviceAuthorization
{
  public interface IDeviceAuthorizationService
  {
    void GetPasscode(ServiceContext serviceContext, GetPasscodeParameters getPasscodeParameters,
                     ResultHandler<GetPasscodeResult> resultHandler, ErrorHandler errorHandler);

    void SignIn(ServiceContext serviceContext, SignInParameters signInParameters,
                ResultHandler<SignInResult> resultHandler, ErrorHandler errorHandler);

    void GrantAccessToDevice(ServiceContext serviceContext, GrantAccessToDeviceParameters grantAccessToDeviceParameters,
                             ResultHandler<DefaultResult> resultHandler, ErrorHandler errorHandler);

    void RevokeAccessToDevice(ServiceContext serviceContext, RevokeAccessToDeviceParameters revokeAccessToDeviceParameters,
                              ResultHandler<DefaultResult> resultHandler, ErrorHandler errorHandler);

    /// <summary>
    /// The check reports through an IsAccessToDeviceGrantedAccessibilityResult rather than a plain
    /// boolean, so callers read the answer from that result object.
    /// </summary>
    void IsAccessToDeviceGranted(ServiceContext serviceContext, IsAccessToDeviceGrantedParameters isAccessToDeviceGrantedParameters,
                                 ResultHandler<IsAccessToDeviceGrantedAccessibilityResult> resultHandler, ErrorHandler errorHandler);
  }
}
