/*
 * HTTP response abstraction exposing the status code, status checks, and the body as text, bytes
 * or deserialized JSON.
 */
namespace PrileNia.BlueCloud.Client.Web
{
  public interface IWebResponse
  {
    int StatusCode { get; }
    bool IsOK { get; }
    bool IsCreated { get; }
    
    string GetBody();
    
    byte[] GetBodyAsBytes();
    
    T GetJsonBody<T>();
  }  
}
