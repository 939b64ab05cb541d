/*
 * Contract for account authorization operations. Each method takes a ServiceContext, a parameter
 * object, and success and error callbacks instead of returning a value, so outcomes arrive only
 * through those callbacks. Sign-in yields a SignInResult. The sign-up, verification,
 * re-verification, password reset and password change calls all report a DefaultResult.
 */
using PrileNia.BlueCloud.Client.Model;
using PrileNia.BlueCloud.Client.Model.Authorization;

namespace PrileNia.BlueCloud.Client.Service.Authorization
{
  public interface IAuthorizationService
  {
    void SignIn(ServiceContext serviceContext, SignInParameters signInParameters,
                ResultHandler<SignInResult> resultHandler, ErrorHandler errorHandler);
                
    /// <summary>
    /// The SignUpParameters argument is made with SignUpParameters.NewSignUpParameters(), the
    /// With... setters and Build().
    /// </summary>
    void SignUp(ServiceContext serviceContext, SignUpParameters signUpParameters,
      ResultHandler<DefaultResult> resultHandler, ErrorHandler errorHandler);

    void VerifySignedUp(ServiceContext serviceContext, VerifySignedUpParameters verifySignedUpParameters,
      ResultHandler<DefaultResult> resultHandler, ErrorHandler errorHandler);

    void ReverifySignedUp(ServiceContext serviceContext, ReverifySignedUpParameters reverifySignedUpParameters,
      ResultHandler<DefaultResult> resultHandler, ErrorHandler errorHandler);

    void ResetPassword(ServiceContext serviceContext, ResetPasswordParameters resetPasswordParameters,
      ResultHandler<DefaultResult> resultHandler, ErrorHandler errorHandler);

    void ChangePassword(ServiceContext serviceContext, ChangePasswordParameters changePasswordParameters,
      ResultHandler<DefaultResult> resultHandler, ErrorHandler errorHandler);
  }
}
