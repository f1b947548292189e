namespace DBackupCommsEngine
{
	/// <summary>The object types of the server database's Objects table (oType).</summary>
	public static class ObjectTypes
	{
		public const int objClient = DDSServerDataInterface.DDSObjectData.TYPE_CLIENT;
	}
}
