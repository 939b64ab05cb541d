/*
 * Contract for user operations: looking up the logged-in or current user, checking whether a
 * username or email is free, searching and fetching users, and creating, registering, updating and
 * deleting them, plus changing a password. Every method reports through a typed ResultHandler and
 * an ErrorHandler. Write operations deliver only a DefaultResult. The two self-lookups take no
 * parameter object, only the ServiceContext.
 */
using PrileNia.BlueCloud.Client.Model;
using PrileNia.BlueCloud.Client.Model.User;

namespace PrileNia.BlueCloud.Client.Service.User
{
  public interface IUserService
  {
    /// <summary>
    /// GetLoggedInUser and GetCurrentUser each have their own result type, so their results are not
    /// interchangeable.
    /// </summary>
    void GetLoggedInUser(ServiceContext serviceContext, ResultHandler<GetLoggedInUserResult> resultHandler, ErrorHandler errorHandler);

    void GetCurrentUser(ServiceContext serviceContext, ResultHandler<GetCurrentUserResult> resultHandler, ErrorHandler errorHandler);

    /// <summary>
    /// The availability checks have dedicated result types, so a username or email can be checked
    /// before CreateUser, RegisterUser or sign-up.
    /// </summary>
    void CheckUsernameAvailability(ServiceContext serviceContext, CheckUsernameAvailabilityParameters checkUsernameAvailabilityParameters,
                                ResultHandler<CheckUsernameAvailabilityResult> resultHandler, ErrorHandler errorHandler);

    void CheckEmailAvailability(ServiceContext serviceContext, CheckEmailAvailabilityParameters checkEmailAvailabilityParameters,
                                ResultHandler<CheckEmailAvailabilityResult> resultHandler, ErrorHandler errorHandler);

    void SearchUsers(ServiceContext serviceContext, SearchUsersParameters searchUsersParameters,
                     ResultHandler<SearchUsersResult> resultHandler, ErrorHandler errorHandler);

    void GetUser(ServiceContext serviceContext, GetUserParameters getUserParameters,
                 ResultHandler<GetUserResult> resultHandler, ErrorHandler errorHandler);

    /// <summary>
    /// CreateUser and RegisterUser take different parameter types, and both report only a
    /// DefaultResult.
    /// </summary>
    void CreateUser(ServiceContext serviceContext, CreateUserParameters createUserParameters,
                    ResultHandler<DefaultResult> resultHandler, ErrorHandler errorHandler);

    void RegisterUser(ServiceContext serviceContext, RegisterUserParameters registerUserParameters,
                      ResultHandler<DefaultResult> resultHandler, ErrorHandler errorHandler);

    void UpdateUser(ServiceContext serviceContext, UpdateUserParameters updateUserParameters,
                    ResultHandler<DefaultResult> resultHandler, ErrorHandler errorHandler);

    void DeleteUser(ServiceContext serviceContext, DeleteUserParameters deleteUserParameters,
                    ResultHandler<DefaultResult> resultHandler, ErrorHandler errorHandler);

    /// <summary>
    /// Takes Model.User's ChangePasswordParameters (CurrentUsername in the path), not the authorization service's.
    /// </summary>
    void ChangePassword(ServiceContext serviceContext, ChangePasswordParameters changePasswordParameters,
                        ResultHandler<DefaultResult> resultHandler, ErrorHandler errorHandler);
  }
}
