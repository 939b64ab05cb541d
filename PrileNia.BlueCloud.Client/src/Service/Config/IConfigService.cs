/*
 * Contract for reading and managing configuration entries through callback-based calls. GetConfig
 * and GetApplicationConfig return typed results through their handlers, while create, update and
 * delete report only a DefaultResult. Every method takes the ServiceContext first and the result
 * and error handlers last, with a dedicated parameter type per operation.
 */
using PrileNia.BlueCloud.Client.Model;
using PrileNia.BlueCloud.Client.Model.Config;

namespace PrileNia.BlueCloud.Client.Service.Config
{
  public interface IConfigService
  {
    void GetConfig(ServiceContext serviceContext, GetConfigParameters getConfigParameters,
                   ResultHandler<GetConfigResult> resultHandler, ErrorHandler errorHandler);

    void CreateConfig(ServiceContext serviceContext, CreateConfigParameters createConfigParameters,
                      ResultHandler<DefaultResult> resultHandler, ErrorHandler errorHandler);

    void UpdateConfig(ServiceContext serviceContext, UpdateConfigParameters updateConfigParameters,
                      ResultHandler<DefaultResult> resultHandler, ErrorHandler errorHandler);

    void DeleteConfig(ServiceContext serviceContext, DeleteConfigParameters deleteConfigParameters,
                      ResultHandler<DefaultResult> resultHandler, ErrorHandler errorHandler);

    void GetApplicationConfig(ServiceContext serviceContext, GetApplicationConfigParameters getApplicationConfigParameters,
                              ResultHandler<GetApplicationConfigResult> resultHandler, ErrorHandler errorHandler);
  }
}
