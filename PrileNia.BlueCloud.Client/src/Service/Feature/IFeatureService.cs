/*
 * Contract with a single callback-based query that fetches features for the given context and
 * parameters into a GetFeaturesResult.
 */
using PrileNia.BlueCloud.Client.Model;
using PrileNia.BlueCloud.Client.Model.Feature;

namespace PrileNia.BlueCloud.Client.Service.Feature
{
  public interface IFeatureService
  {
    void GetFeatures(ServiceContext serviceContext, GetFeaturesParameters getFeaturesParameters,
                     ResultHandler<GetFeaturesResult> resultHandler, ErrorHandler errorHandler);
  }
}
