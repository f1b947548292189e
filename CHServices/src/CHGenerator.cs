namespace CHServices
{
	/// <summary>
	/// The hash generator that the server, its data interface and the server manager call:
	/// the same code as the client's StartupInit, reached under this name.
	/// </summary>
	public class CHGenerator : DDSClient.StartupInit
	{
	}
}
