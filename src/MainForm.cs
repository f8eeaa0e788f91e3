/*
 * Patches an installed point-of-sale program from the folder where the running executable sits. A
 * click on the apply button reads the install path from the local-machine registry and derives the
 * log file from it. It then kills the listed processes, waits until the listed desktop programs
 * are closed, asks the listed Windows services to stop, pauses, copies POS_FILES over the install
 * path and starts the services again. The registry and copy steps log through FileLog. The log
 * path is set only after the registry read, so that first read logs with a null path.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;

using ServiceProc = System.ServiceProcess;

namespace FenveZa
{
	public partial class MainForm : Form
	{
		private const string _posFilesFolderNameFromPatchZip = "POS_FILES";
		/// <summary>
		/// Looked for under _commonProgramFilesPath, not next to the executable. Its subfolders are
		/// merged one level up into that folder, and it is then deleted.
		/// </summary>
		private const string _commonFilesFolderFromPatchZip = "COMMON_FILES";
		/// <summary>
		/// Key under HKEY_LOCAL_MACHINE whose InstallationPath value gives both the copy target and
		/// the folder for the log file.
		/// </summary>
		private const string _posRegistryPath = @"Software\Sage Software\Products\ZEPOS";
		private static string _commonProgramFilesPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles), "Sage Software");
		/// <summary>
		/// Static initializers run in textual order, so this line must stay below
		/// _commonProgramFilesPath; otherwise Path.Combine would get null and throw.
		/// </summary>
		private static string _classicCommonComponentPath = Path.Combine(_commonProgramFilesPath , "ClassicCommonComponent");
		private static string _licenseServicePath = Path.Combine(_commonProgramFilesPath , "LicenseService");
		/// <summary>
		/// Folder of the running executable, set in the constructor; POS_FILES is looked up
		/// relative to it.
		/// </summary>
		private string _patchSourcePath;
		private List<DllRegInfo> _dllForRegistration = new List<DllRegInfo>()
		{
			new DllRegInfo(){ DllFileName = "ClassicCommonComponent.dll", DllPath = _classicCommonComponentPath, DotNetRegistration = true},
			new DllRegInfo(){ DllFileName = "UBS.Network.LicenseConnector.dll", DllPath = _licenseServicePath, DotNetRegistration = true}
		};
		/// <summary>
		/// Stays null until the apply click reads the registry; FileLog treats a null path as a
		/// request to write to the event log.
		/// </summary>
		private string _logFilePath;
		private string _posInstallationPath;

		public MainForm()
		{
			InitializeComponent();
			// Assembly.Location is the full path of the executable file, so a path ending in
			// \FenveZa.exe yields its parent folder.
			_patchSourcePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
		}

		/// <summary>
		/// Runs every patch step in order on the UI thread. Any exception shows its message and
		/// ends the process, so the success text below is set only when every step has returned.
		/// </summary>
		private void uxApplyPatchNow_Click(object sender, EventArgs e)
		{
			uxLabelPatchStatus.Text = "Applying hotfix now, please wait......";
			uxApplyPatchNow.Enabled = false;
			// DoEvents lets the form repaint the new label text and the disabled button before the
			// long blocking work begins.
			Application.DoEvents();
			try
			{
				// Throws when the key is missing, and the catch below then ends the program before
				// anything is killed, stopped or copied.
				_posInstallationPath = ReadRegValue(_posRegistryPath, "InstallationPath");
				_logFilePath = Path.Combine(_posInstallationPath, "FenveZa.log");
				KillAllSageProcesses();
				StopAllSageServices();
				// ServiceController.Stop returns once the stop is requested, not once the service
				// has stopped, so this pause gives services time to release their files.
				System.Threading.Thread.Sleep(5000);
				CopyWithOverwriteAllFiles(Path.Combine(_patchSourcePath, _posFilesFolderNameFromPatchZip), _posInstallationPath);
				StartAllSageServices();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Sage POS 2015 Hotfix Exception", MessageBoxButtons.OK, MessageBoxIcon.Error);
				// Ends the process at once with exit code 0; services stopped before the failure
				// stay stopped.
				Environment.Exit(0);
			}
			// CopyWithOverwriteAllFiles reports a failed copy and rethrows it, so this text is shown
			// only after every file was handled.
			uxLabelPatchStatus.Text = "Hotfix patching done successfully.";
			uxApplyPatchNow.Enabled = false;
			// Hiding the button keeps the patch from being applied a second time in the same
			// session.
			uxApplyPatchNow.Visible = false;
		}

		private void uxClose_Click(object sender, EventArgs e)
		{
			this.Close();
			// Environment.Exit ends the process even if other forms or threads remain.
			Environment.Exit(0);
		}

		/// <summary>
		/// Prefixes the message with the local time and tag, so tag ReadRegistry gives
		/// "&lt;time&gt; - [ReadRegistry]Reading ..." with no space after the bracket. A null or
		/// empty path sends the line to the event log; otherwise the line is appended to the file,
		/// which StreamWriter creates if missing. Any failure falls back to the event log with the
		/// exception text.
		/// </summary>
		public static void FileLog(String logFilePath, String logTag, String log)
		{
			//Logging Code for TroubleShooting
			bool appendLog = true;
			// Both flags are fixed to true, so the write branch always runs and the file is
			// appended to, never replaced.
			bool writeLog = true;
			try
			{
				log = DateTime.Now.ToString() + " - [" + logTag + "]" + log;
					
				if (writeLog)
				{
					//create and Instantiate a new file stream object and
					//create the new file
					if (string.IsNullOrEmpty(logFilePath))
					{
						EventLog eventLog = new EventLog();
						eventLog.Source = "FenveZa";
						eventLog.WriteEntry(log);
					}
					else
					{
						// A new writer is opened and closed on each call, so each line reaches the
						// file at once and the file is not held between calls.
						StreamWriter s = new StreamWriter(logFilePath, appendLog);

						//Write passed in data
						s.WriteLine(log);
						//Close the file stream
						s.Close();
					}
				}
			}
			catch (Exception e)
			{
				// If this event log write also throws, the exception leaves FileLog.
				EventLog eventLog = new EventLog();
				eventLog.Source = "FenveZa";
				eventLog.WriteEntry(log + "\n" + e.ToString());
			}
		}

		/// <summary>
		/// Merges each direct subfolder of COMMON_FILES into a same-named folder beside it, one
		/// level deep. Files sitting directly in COMMON_FILES, and deeper subfolders, are not
		/// copied. Errors are logged and shown but not rethrown.
		/// </summary>
		private void MoveCommonFilesFolder()
		{
			string functionName = "CopyCommonFiles";
			try
			{
				string CommonFilesSourceFolder = Path.Combine(_commonProgramFilesPath, _commonFilesFolderFromPatchZip);
				FileLog(_logFilePath, functionName, "Common Files Source Path: " + CommonFilesSourceFolder);
				string targetCommonFilesSourceFolder = "";
				if (Directory.Exists(CommonFilesSourceFolder))
				{
					FileLog(_logFilePath, functionName, "Common Files Source Path exists: " + CommonFilesSourceFolder);
					//first check whether is there any sub-folder, if yes, copy sub-folder and its content too
					//and delete the sub-folder from Program Files Common folder
					foreach (string folderPath in Directory.GetDirectories(CommonFilesSourceFolder))
					{
						//if not exists target folder, create a folder
						targetCommonFilesSourceFolder = Path.Combine(_commonProgramFilesPath, Path.GetFileName(folderPath));
						if (!Directory.Exists(targetCommonFilesSourceFolder))
						{
							Directory.CreateDirectory(targetCommonFilesSourceFolder);
						}
						FileLog(_logFilePath, functionName, "Target Common Files Source Path exists: " + targetCommonFilesSourceFolder);
						foreach (string filePath in Directory.GetFiles(folderPath))
						{
							FileInfo fi1 = new FileInfo(filePath);
							FileInfo fi2 = new FileInfo(Path.Combine(targetCommonFilesSourceFolder, fi1.Name));
							// A file is copied when the target is missing or its last write time
							// is equal to or older than the source's; a newer target is kept and
							// logged.
							if (! fi2 .Exists)
							{
								File.Copy(fi1.FullName, fi2.FullName, true);
								FileLog(_logFilePath, functionName, "Common Files Source Path copied to: " + targetCommonFilesSourceFolder);
							}
							else if (fi1.LastWriteTime >= fi2.LastWriteTime)
							{
								File.Copy(fi1.FullName, fi2.FullName, true);
								FileLog(_logFilePath, functionName, "Common Files Source Path copied to: " + targetCommonFilesSourceFolder);
							}
							else
							{
								FileLog(_logFilePath, functionName, "Common file " + filePath + " not copied to: " + targetCommonFilesSourceFolder + " due to existing production file is having newer last modified date time.");
							}
						}
					}

					//delete COMMON_FILES folder and its content
					try
					{
						FileLog(_logFilePath, functionName, "Try to delete folder: " + CommonFilesSourceFolder);
						// The recursive delete removes the source folder even when some files were
						// skipped; a failure here is only logged, so the method still finishes.
						Directory.Delete(CommonFilesSourceFolder, true);
						FileLog(_logFilePath, functionName, "Folder deleted successfully: " + CommonFilesSourceFolder);
					}
					catch (System.Exception ex)
					{
						FileLog(_logFilePath, functionName, "Failed to delete folder: " + CommonFilesSourceFolder + "\nError: " + ex.ToString());
					}
				}
				else
				{
					FileLog(_logFilePath, functionName, "Common File Source Path not exists.");
				}

			}
			catch (System.Exception ex)
			{
				FileLog(_logFilePath, functionName, "Failed during the process of copying Common Files folder from source folder. \nError: " + ex.ToString());
				MessageBox.Show("Failed while folder being copied.\n" + ex.ToString());
			}
		}

		/// <summary>
		/// Copies files from sourceFolder into targetFolder, and from each direct subfolder into a
		/// same-named folder under _posInstallationPath, whatever targetFolder is. Deeper levels
		/// are not visited. Any exception is logged, shown and rethrown, so the caller stops.
		/// </summary>
		private void CopyWithOverwriteAllFiles(string sourceFolder, string targetFolder)
		{
			string functionName = "CopyWithOverwriteAllFiles";
			try
			{
				FileLog(_logFilePath, functionName, string.Format("Source: {0} \nDestination: {1}", sourceFolder, targetFolder));
				// A missing source folder is only logged, so the caller carries on and reports
				// success with nothing copied.
				if (Directory.Exists(sourceFolder))
				{
					FileLog(_logFilePath, functionName, "Source Path exists: " + sourceFolder);
					foreach (string filePath in Directory.GetFiles(sourceFolder))
					{
						FileInfo fi1 = new FileInfo(filePath);
						FileInfo fi2 = new FileInfo(Path.Combine(targetFolder, fi1.Name));
						if (!fi2.Exists)
						{
							File.Copy(fi1.FullName, fi2.FullName, true);
							FileLog(_logFilePath, functionName, "File " + filePath + " copied to: " + targetFolder);
						}
						else if (fi2.Name.ToUpper() == "JAYROCK.JSON.DLL" || fi2.Name.ToUpper() == "IONIC.ZIP.DLL")
						{
							// Once present in the target, these two names, compared
							// case-insensitively through ToUpper, are left in place whatever their
							// dates. A missing one is still copied by the branch above. The
							// subfolder loop has no such exception.
							continue;
						}
						else if (fi1.LastWriteTime >= fi2.LastWriteTime)
						{
							// Reached when the target exists and is not newer. For example, source
							// 10:00 and target 10:00 copies, while source 10:00 and target 10:05
							// keeps the target.
							File.Copy(fi1.FullName, fi2.FullName, true);
							FileLog(_logFilePath, functionName, "File " + filePath + " copied to: " + targetFolder);
						}
						else
						{
							FileLog(_logFilePath, functionName, "File " + filePath + " not copied to: " + targetFolder + " due to existing production file is having newer last modified date time.");
						}
					}

					if (Directory.GetDirectories(sourceFolder).Length > 0)
					{
						foreach (string folderPath in Directory.GetDirectories(sourceFolder))
						{
							//if not exists target folder, create a folder
							string targetSubFolder = Path.Combine(_posInstallationPath, Path.GetFileName(folderPath));
							// Subfolders are resolved against _posInstallationPath, which the
							// click handler sets before this call and also passes as targetFolder,
							// so there both resolve to the same place.
							if (!Directory.Exists(targetSubFolder))
							{
								FileLog(_logFilePath, functionName, "Create target subfolder: " + targetSubFolder);
								Directory.CreateDirectory(targetSubFolder);
							}
							foreach (string filePath in Directory.GetFiles(folderPath))
							{
								FileInfo fi1 = new FileInfo(filePath);
								FileInfo fi2 = new FileInfo(Path.Combine(targetSubFolder, fi1.Name));
								if (!fi2.Exists)
								{
									File.Copy(fi1.FullName, fi2.FullName, true);
									FileLog(_logFilePath, functionName, "File " + filePath + " copied to: " + targetSubFolder);
								}
								else if (fi1.LastWriteTime >= fi2.LastWriteTime)
								{
									File.Copy(fi1.FullName, fi2.FullName, true);
									FileLog(_logFilePath, functionName, "File " + filePath + " copied to: " + targetSubFolder);
								}
								else
								{
									FileLog(_logFilePath, functionName, "File " + filePath + " not copied to: " + targetSubFolder + " due to existing production file is having newer last modified date time.");
								}
							}
						}
					}
				}
				else
				{
					FileLog(_logFilePath, functionName, string.Format("Source folder does not exists: {0}", sourceFolder));
				}
			}
			catch (System.Exception ex)
			{
				FileLog(_logFilePath, functionName, "Failed during the process of copying Common Files folder from source folder. \nError: " + ex.ToString());
				MessageBox.Show("Failed while folder being copied.\n" + ex.ToString());
				// throw keeps the original stack trace; the click handler catches the exception,
				// shows the message again and exits.
				throw;
			}
		}

		/// <summary>
		/// Opens the key read-only under HKEY_LOCAL_MACHINE and returns the value as text. A
		/// missing key is logged and throws. A missing value makes GetValue return null, and
		/// ToString on that throws a NullReferenceException.
		/// </summary>
		private string ReadRegValue(string regPath, string keyName)
		{
			string functionName = "ReadRegistry";
			FileLog(_logFilePath, functionName, "Reading registry path: " + regPath + " | key: " + keyName);
			using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(regPath))
			{
				if (rk != null)
				{
					string returnValue = rk.GetValue(keyName).ToString();
					rk.Close();
					FileLog(_logFilePath, functionName, "Registry return: " + returnValue);
					return returnValue;
				}
				else
				{
					FileLog(_logFilePath, functionName, "Failed to open registry path: " + regPath + " | key: " + keyName);
					throw new Exception("Failed to open registry path.");
				}
			}
		}

		/// <summary>
		/// CreateSubKey opens the key for writing and creates it if missing, and the value is
		/// stored as a string. The method returns true on success and otherwise throws, so it never
		/// returns false.
		/// </summary>
		private bool WriteRegEntry(string regPath, string keyName, string keyValue)
		{
			string functionName = "UpdateRegistry";
			using (RegistryKey rk = Registry.LocalMachine.CreateSubKey(regPath))
			{
				if (rk != null)
				{
					rk.SetValue(keyName, keyValue);
					rk.Close();
					FileLog(_logFilePath, functionName, "Registry updated successfully: " + regPath + " | key: " + keyName + " | value: " + keyValue);
					return true;
				}
				else
				{
					throw new Exception("Failed to update registry path: " + regPath + " | key: " + keyName + " | value: " + keyValue);
				}
			}
		}

		/// <summary>
		/// Builds the child path after trimming trailing backslashes from the parent, so parent
		/// A\B\ with name C gives A\B\C. The parent is opened writable because DeleteSubKeyTree
		/// needs write access. The child is opened only to test that it exists. A missing child is
		/// logged, and the result is true either way.
		/// </summary>
		private bool DeleteRegSubKey(string regSubKeyParentPath, string regSubKeyName)
		{
			string subKeyChecking = regSubKeyParentPath.TrimEnd('\\') + @"\" + regSubKeyName;
			string functionName = "DeleteRegistryKey";
			FileLog(_logFilePath, functionName, "Delete registry subkey path: " + subKeyChecking);
			using (RegistryKey r = Registry.LocalMachine.OpenSubKey(regSubKeyParentPath, true))
			using (RegistryKey subKeyExists = Registry.LocalMachine.OpenSubKey(subKeyChecking))
			{
				if (subKeyExists != null)
				{
					r.DeleteSubKeyTree(regSubKeyName);
				}
				else
				{
					FileLog(_logFilePath, functionName, string.Format("Old premise app registry key {0} not found, no registry deletion done.", subKeyChecking));
				}
			}

			return true;
		}

		/// <summary>
		/// Windows service names, stopped before the copy and started after it, in list order.
		/// </summary>
		private List<string> SageServiceNames = new List<string>()
		{
			"SageConnectPremiseService",
			"SageSchedulerService",
			"SageUBSBackupService",
			"SageUBSLicenseService",
			"SageUBSServiceWatchdog",
			"SageUBSUpdateService",
			"SageDMSFileWatcherService",
		};
        private List<string> SageServiceProcessName = new List<string>()
        {
            "UBS.Phoenix.Server",
            "UBS.Phoenix.Server.Watchdog",    
            "UBS.SIS.Premise.Service",
            "UBS.UBSService",
            "SageSchedulerService",
            "SageDMSFileWatcherService",
            "wpos"
        };
		/// <summary>
		/// Blocks until none of six desktop program names is running, then asks each listed service
		/// to stop. On a match it shows a message box, takes a new snapshot and scans again. The
		/// loop ends only after a full scan with no match. A service that is missing, already
		/// stopped or unable to stop is skipped silently.
		/// </summary>
		private void StopAllSageServices()
		{
			Application.DoEvents();

			Process[] currentRunningProcess = Process.GetProcesses();
			string processName = string.Empty;
			bool _checkSageApp = false;
			do
			{
				foreach (Process p in currentRunningProcess)
				{
					// Names are lowered so the comparison with the lowercase names below ignores
					// case.
					processName = p.ProcessName.ToLower();
					if (processName == "vstk" || processName == "wpay" || processName == "daccount" ||
						processName == "phoenixdt" || processName == "wpos" || processName == "hrms")
					{
						_checkSageApp = true;
						MessageBox.Show("Other Sage software is running, kindly close all the running Sage softwares and press OK button to continue.");
						// A fresh snapshot is needed; otherwise the loop would keep finding the
						// same process after the user closed it.
						currentRunningProcess = Process.GetProcesses();
						break;
					}
					else
						_checkSageApp = false;
				}
			} while (_checkSageApp);
			try
			{
				ServiceProc.ServiceController sc = null;
				foreach (string p in SageServiceNames)
				{
					try
					{
						sc = new ServiceProc.ServiceController(p);
						if (sc.CanStop)
						{
							sc.Stop();
						}
					}
					catch { }
				}
			}
			catch
			{ }
		}

		/// <summary>
		/// Start is requested for each listed service without waiting; a service that is missing or
		/// already running throws and is skipped.
		/// </summary>
		private void StartAllSageServices()
		{
			Application.DoEvents();
			try
			{
				ServiceProc.ServiceController sc = null;
				foreach (string p in SageServiceNames)
				{
					try
					{
						sc = new ServiceProc.ServiceController(p);
						sc.Start();
					}
					catch { }
				}
			}
			catch
			{ }
		}

		/// <summary>
		/// Kill does not wait for the process to exit. If one kill throws, the remaining matches
		/// for that name are skipped and the next name is tried.
		/// </summary>
		private void KillAllSageProcesses()
		{
			foreach (string processName in SageServiceProcessName)
			{
				try
				{
					foreach (Process p in Process.GetProcessesByName(processName))
					{
						p.Kill();
					}
				}
				catch { }
			}
		}

		/// <summary>
		/// Holds a DLL file name, its folder and a registration flag; the parameterless constructor
		/// serves the object initializers in _dllForRegistration.
		/// </summary>
		private class DllRegInfo
		{
			public string DllFileName { get; set; }
			public string DllPath { get; set; }
			public bool DotNetRegistration { get; set; }

			public DllRegInfo() { }

			public DllRegInfo(string dllFileName, string dllPath, bool dotNetRegistration)
			{
				DllFileName = dllFileName;
				DllPath = dllPath;
				DotNetRegistration = dotNetRegistration;
			}

		}
	}
}
