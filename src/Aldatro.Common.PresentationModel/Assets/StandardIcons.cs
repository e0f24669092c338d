/*
 * Exposes a fixed set of image URIs as static properties, each built by CreateIconUri from a file
 * name under Assets/Images in this class's own assembly. Nothing is cached, so every property read
 * creates a new Uri through PackUriHelper.
 */
using System;

using Aldatro.Common.Utils;

// ReSharper disable once CheckNamespace
namespace Aldatro.Common.PresentationModel.Assets
{
	public static class StandardIcons
	{
        public static Uri FolderOpen { get { return CreateIconUri("folder_open.png"); } }
        public static Uri FolderClosed { get { return CreateIconUri("folder_closed.png"); } }

        public static Uri AddUri { get { return CreateIconUri("add.png"); } }
        public static Uri RemoveUri { get { return CreateIconUri("remove.png"); } }

		public static Uri PlayUri { get { return CreateIconUri("play.png"); } }
		public static Uri RecordUri { get { return CreateIconUri("record.png"); } }
		public static Uri PauseUri { get { return CreateIconUri("pause.png"); } }
		public static Uri StopUri { get { return CreateIconUri("stop.png"); } }

        public static Uri PlaySmallUri { get { return CreateIconUri("play_small.png"); } }
        public static Uri RecordSmallUri { get { return CreateIconUri("record_small.png"); } }
        public static Uri PauseSmallUri { get { return CreateIconUri("pause_small.png"); } }
        public static Uri StopSmallUri { get { return CreateIconUri("stop_small.png"); } }

		public static Uri FailureUri {get { return CreateIconUri("failure.png"); }}
		public static Uri JumpUri { get { return CreateIconUri("jump.png"); } }
		public static Uri PassedUri {get { return CreateIconUri("passed.png"); }}
		public static Uri HourglassUri { get { return CreateIconUri("hourglass.png"); } }

		public static Uri SettingsUri { get { return CreateIconUri("settings.png"); } }
		public static Uri CsvUri { get { return CreateIconUri("csv.png"); } }

		public static Uri QuestionUri { get { return CreateIconUri("question.png"); } }
		public static Uri RefresnUri { get { return CreateIconUri("refresh.png"); } }

		public static Uri InfoUri { get { return CreateIconUri("info.png"); } }
		public static Uri WarningUri { get { return CreateIconUri("warning.png"); } }
		public static Uri ErrorUri { get { return CreateIconUri("error.png"); } }

		public static Uri LockUri { get { return CreateIconUri("lock.png"); } }
		public static Uri UnlockUri { get { return CreateIconUri("unlock.png"); } }

		/// <summary>
		/// Prefixes the name with the fixed folder and resolves it against the assembly that
		/// declares StandardIcons, not the caller's, so "add.png" always means
		/// Assets/Images/add.png in this assembly; ViewModelBase.CreatePackUri instead resolves
		/// against the concrete subclass's assembly.
		/// </summary>
		private static Uri CreateIconUri(string iconPath)
		{
			return PackUriHelper.CreateUri("Assets/Images/" + iconPath, typeof(StandardIcons).Assembly);
		}
	}
}
