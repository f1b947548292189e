/*
 * Declares the delegate signatures for the backup manager's events: one taking ready arguments,
 * one taking progress arguments, and three returning a bool to whichever code raises them.
 */
using System.ServiceProcess;

namespace AlmeVo {
  /*============================================================================ */
  public delegate void BMReadyEventHandler(object sender, BackupManagerReadyEventArgs e);
  public delegate void BMProgressEventHandler(object sender, BackupManagerProgressEventArgs e);
  /// <summary>
  /// These three hooks take the same progress arguments as the plain progress delegate and differ
  /// only in name and in returning a bool.
  /// </summary>
  public delegate bool BMBeforeFolderScanEventHandler(object sender, BackupManagerProgressEventArgs e);
  public delegate bool BMBeforeFolderBackupEventHandler(object sender, BackupManagerProgressEventArgs e);
  public delegate bool BMBeforeFileBackupEventHandler(object sender, BackupManagerProgressEventArgs e);
}
