/*
 * Command-line helper that, given four arguments starting with "moverunonce", moves a printer's
 * run-once settings file into a session folder, preferring a document-specific file over the
 * general one.
 */
using solroNor.PdfWriter;
using System;
using System.IO;
using System.Windows.Forms;

namespace Port
{
	internal static class Program
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		private static void Main(string[] args)
		{
			// Any other argument count only shows a message box and exits.
			if (args.Length != 4)
			{
				MessageBox.Show("This is an internal program used by the printer port.", Application.ProductName + " " + Application.ProductVersion);
				return;
			}

			var action = args[0];
			switch (action)
			{
				case "moverunonce":
					var printerName = args[1];
					var documentName = args[2];
					var sessionFolder = args[3];
					MoveRunonce(printerName, documentName, sessionFolder);
					break;
				default:
					MessageBox.Show("Unknown action: " + action + ".", Application.ProductName + " " + Application.ProductVersion);
					break;
			}
		}

		private static void MoveRunonce(string printerName, string documentName, string sessionFolder)
		{
			if (!Directory.Exists(sessionFolder))
			{
				return;
			}

			var settings = new PdfSettings();
			settings.PrinterName = printerName;

			// Tries the document-specific path first, then the path returned when the document
			// name is null.
			string ini = settings.GetSettingsFilePath(PdfSettingsFileType.RunOnce, documentName);
			if (!File.Exists(ini))
			{
				ini = settings.GetSettingsFilePath(PdfSettingsFileType.RunOnce, null);
			}
			if (!File.Exists(ini))
			{
				return;
			}
			var destIni = Path.Combine(sessionFolder, "runonce.ini");
			// File.Move throws if runonce.ini already exists in the session folder.
			File.Move(ini, destIni);
		}

		private static void CreateTestIni(string printerName, string documentName)
		{
			// Writes a timestamp into the run-once file at the document-specific path, the first
			// path MoveRunonce checks.
			var settings = new PdfSettings { PrinterName = printerName };
			settings.SetValue("Test", System.DateTime.Now.ToString());
			var filePath = settings.GetSettingsFilePath(PdfSettingsFileType.RunOnce, documentName);
			settings.WriteSettings(filePath);
		}
	}
}
