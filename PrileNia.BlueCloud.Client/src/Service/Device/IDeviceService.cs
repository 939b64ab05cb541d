/*
 * Contract for registering, removing, fetching and searching devices. Each method delivers its
 * outcome through a ResultHandler or an ErrorHandler rather than a return value.
 */
using PrileNia.BlueCloud.Client.Model;
using PrileNia.BlueCloud.Client.Model.Device;

namespace PrileNia.BlueCloud.Client.Service.Device
{
  public interface IDeviceService
  {
    void AddDevice(ServiceContext serviceContext, AddDeviceParameters addDeviceParameters,
                   ResultHandler<DefaultResult> resultHandler, ErrorHandler errorHandler);

    void RemoveDevice(ServiceContext serviceContext, RemoveDeviceParameters removeDeviceParameters,
                      ResultHandler<DefaultResult> resultHandler, ErrorHandler errorHandler);

    void GetDevice(ServiceContext serviceContext, GetDeviceParameters getDeviceParameters,
                   ResultHandler<GetDeviceResult> resultHandler, ErrorHandler errorHandler);

    /// <summary>
    /// Search reports a SearchDevicesResult, distinct from the single-device GetDeviceResult.
    /// </summary>
    void SearchDevices(ServiceContext serviceContext, SearchDevicesParameters searchDevicesParameters,
                       ResultHandler<SearchDevicesResult> resultHandler, ErrorHandler errorHandler);
  }
}
