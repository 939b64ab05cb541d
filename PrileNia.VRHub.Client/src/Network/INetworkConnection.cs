using System.IO;
using System.Linq;

namespace PrileNia.VRHub.Client.Network
{
	/// <summary>
	/// Runs inside Read so the whole read happens as one step on the connection.
	/// </summary>
	public delegate T ReadDelegate<T>();

	/// <summary>
	/// Runs inside Write so the whole write happens as one step on the connection.
	/// </summary>
	public delegate void WriteDelegate();

	/// <summary>
	/// Wraps one connection's stream; reads and writes go through delegates so each runs as a
	/// single step.
	/// </summary>
	public interface INetworkConnection
	{
		/// <summary>
		/// Get the stream of this connection.
		/// </summary>
		Stream Stream { get; }

		/// <summary>
		/// In a single step, allow this connection to read from <code>InputStream</code> and optionally expect a return value.
		/// </summary>
		/// <typeparam name="T">The value type returned by readDelegate.</typeparam>
		/// <param name="readDelegate">The read delegate.</param>
		/// <returns>The value returned by readDelegate.</returns>
		T Read<T>(ReadDelegate<T> readDelegate);

		/// <summary>
		/// In a single step, allow this connection to write to <code>OutputStream</code>.
		/// </summary>
		/// <param name="writeDelegate">The writing of byte value delegate.</param>
		void Write(WriteDelegate writeDelegate);

		/// <summary>
		/// Disconnect this connection.
		/// </summary>
		void Disconnect();
	}
}
