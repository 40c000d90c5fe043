namespace solroNor.PdfWriter
{
	/// <summary>
	/// The settings files a printer reads: defaults and global for all users, settings and user per
	/// user, and the run-once file that applies to the next print job only.
	/// </summary>
	public enum PdfSettingsFileType
	{
		Defaults,
		Global,
		Settings,
		User,
		RunOnce
	}
}
