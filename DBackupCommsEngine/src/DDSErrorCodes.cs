// The namespace that BackupDataClient.cs names in a `using` line; its codes are DDSErrorLib's.
namespace DDSErrorCodes
{
}
