/*
 * Contract to read and write a profile. GetProfile returns a GetProfileResult through its
 * callback, while SetProfile reports only a DefaultResult. Errors go to the ErrorHandler.
 */
using PrileNia.BlueCloud.Client.Model;
using PrileNia.BlueCloud.Client.Model.Profile;

namespace PrileNia.BlueCloud.Client.Service.Profile
{
  public interface IProfileService
  {
    void GetProfile(ServiceContext serviceContext, GetProfileParameters getProfileParameters,
                    ResultHandler<GetProfileResult> resultHandler, ErrorHandler errorHandler);
    
    void SetProfile(ServiceContext serviceContext, SetProfileParameters setProfileParameters,
                    ResultHandler<DefaultResult> resultHandler, ErrorHandler errorHandler);
  }
}
