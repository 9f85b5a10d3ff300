/*
 * Maps named game files, downloaded bundles and language packs to paths in a "Your Band" folder
 * next to Unity's persistent data path. It opens, tests and deletes these files and builds
 * download URLs. Initialize must run first, because every path is combined with _BasePath, which
 * stays null until then. BundlesVersion appears in local bundle names and in the bundle index and
 * Android URLs. The pathDevId argument picks the extension: 1 gives unity3d and 2 gives jpg; other
 * values give mp3 for bundles and nothing for language packs.
 */
using System.IO;
using BLL;
using BLL.ServiceAPI;
using Shared;
using Skywave.DataStructure;
using UnityEngine;
using YourBand.Shared;

namespace BLL
{
	public static class PathManager
	{
		public const int BundlesVersion = 8;

		private static string _BasePath;

		internal static void Initialize()
		{
			// Takes the parent of persistentDataPath plus "Your Band" and normalizes it with
			// GetFullPath.
			_BasePath = Path.GetFullPath(Path.Combine(Path.Combine(Application.persistentDataPath, ".."), "Your Band"));
		}
		#region ...
		/// <summary>
		/// The directory is created when missing, so existence checks and deletes also create
		/// folders.
		/// </summary>
		private static string Path_GetFullPath(string relativePath, bool createDirectoryIfNotExist = true)
		{
			string path = Path.Combine(_BasePath, relativePath);
			if (createDirectoryIfNotExist)
			{
				if (!Directory.Exists(path))
				{
					Directory.CreateDirectory(path);
				}
			}
			return path;
		}
		/// <summary>
		/// Only Data maps to a folder ("Data/"); any other value yields an empty string, meaning
		/// the base folder itself.
		/// </summary>
		private static string Directory_GetRelativePath(PathManagerDirectories dir)
		{
			string path = string.Empty;
			switch (dir)
			{
				case PathManagerDirectories.Data:
					path += "Data/";
					break;
				default:
					break;
			}
			return path;
		}
		#endregion .
		#region ...
		const int BundlePathType_Android = 1;
		const int BundlePathType_Thumb = 2;

		private static string _Bundle_PathDevId_Extension(int pathDevId)
		{
			string str = null;
			switch (pathDevId)
			{
				case BundlePathType_Android:
					str = "unity3d";
					break;
				case BundlePathType_Thumb:
					str = "jpg";
					break;
				default:
					str = "mp3";
					break;
			}
			return str;
		}

		private static string _LanguagePack_PathDevId_Extension(int pathDevId)
		{
			string str = null;
			switch (pathDevId)
			{
				case BundlePathType_Android:
					str = "unity3d";
					break;
				case BundlePathType_Thumb:
					str = "jpg";
					break;
				default:
					// With no extension the name ends in a dot, for example "LP_5.".
					str = string.Empty;
					break;
			}
			return str;
		}
		#endregion .

		public static Stream File_GetStream(PathManagerFiles file, bool isForRead)
		{
			var path = _File_GetPath(file);
			return File_GetStream(path.Data1, path.Data2, isForRead);
		}
		/// <summary>
		/// Read mode opens an existing file, and FileMode.Open throws FileNotFoundException if it
		/// is missing; write mode creates or truncates it with read-write access. The caller owns
		/// the returned stream and must dispose it.
		/// </summary>
		public static Stream File_GetStream(string pathDir, string pathFile, bool isForRead)
		{
			Stream stream = null;
			var directoryPath = Path_GetFullPath(pathDir, true);
			if (isForRead)
			{
				stream = new FileStream(Path.Combine(directoryPath, pathFile), FileMode.Open, isForRead ? FileAccess.Read : FileAccess.ReadWrite);
			}
			else
			{
				stream = new FileStream(Path.Combine(directoryPath, pathFile), FileMode.Create, isForRead ? FileAccess.Read : FileAccess.ReadWrite);
			}
			return stream;
		}

		public static bool File_Exists(PathManagerFiles file)
		{
			var path = _File_GetPath(file);
			return File_Exists(path.Data1, path.Data2);
		}
		public static bool File_Exists(string pathDir, string pathFile)
		{
			var directoryPath = Path_GetFullPath(pathDir, true);
			return System.IO.File.Exists(Path.Combine(directoryPath, pathFile));
		}



		public static void File_Delete(string pathDir, string pathFile)
		{
			var directoryPath = Path_GetFullPath(pathDir, true);
			// File.Delete does nothing when the file is absent.
			System.IO.File.Delete(Path.Combine(directoryPath, pathFile));
		}

		/// <summary>
		/// Data1 is the relative directory and Data2 the file name. An unmatched value leaves both
		/// empty, so the path is the base folder itself.
		/// </summary>
		static Pair<string, string> _File_GetPath(PathManagerFiles file)
		{
			string path_Dir = string.Empty, path_File = string.Empty;

			switch (file)
			{
				case PathManagerFiles.Bundles:
					path_Dir = Directory_GetRelativePath(PathManagerDirectories.Data);
					path_File = "Bundles.json";
					break;
				case PathManagerFiles.Leaderboard_Local:
					path_Dir = Directory_GetRelativePath(PathManagerDirectories.Data);
					path_File = "Leaderboard_Local.json";
					break;
				case PathManagerFiles.Data_Game:
					path_Dir = Directory_GetRelativePath(PathManagerDirectories.Data);
					path_File = "Data_Game.json";
					break;
				default:
					break;
			}
			return new Pair<string, string>(path_Dir, path_File);
		}
		#region ...
		public static void File_Bundle_Delete(DataItem_Bundle item, int pathDevId)
		{
			File_Delete(Directory_GetRelativePath(PathManagerDirectories.Data), _Bundle_LocalFileName(item, pathDevId));
		}

		public static bool File_Bundle_Exists(DataItem_Bundle item, int pathDevId)
		{
			return File_Exists(Directory_GetRelativePath(PathManagerDirectories.Data), _Bundle_LocalFileName(item, pathDevId));
		}
		public static Stream File_Bundle_GetStream(DataItem_Bundle item, int pathDevId, bool isForRead)
		{
			return File_GetStream(Directory_GetRelativePath(PathManagerDirectories.Data), _Bundle_LocalFileName(item, pathDevId), isForRead);
		}
		public static string File_Bundle_Path(DataItem_Bundle item, int pathDevId)
		{
			return Path.Combine(Path_GetFullPath(Directory_GetRelativePath(PathManagerDirectories.Data)), _Bundle_LocalFileName(item, pathDevId));
		}

		private static string _Bundle_LocalFileName(DataItem_Bundle item, int pathDevId)
		{
			// Version first, then id and extension: item id 12 with pathDevId 1 gives
			// "8_12.unity3d".
			return string.Format("{2}_{0}.{1}", item.Id, _Bundle_PathDevId_Extension(pathDevId), BundlesVersion);
		}
		#endregion ...
		#region ...
		public static bool File_LanguagePack_Exists(LanguagePack item, int pathDevId)
		{
			return File_Exists(Directory_GetRelativePath(PathManagerDirectories.Data), string.Format("LP_{0}.{1}", item.Id, _LanguagePack_PathDevId_Extension(pathDevId)));
		}

		public static Stream File_LanguagePack_GetStream(LanguagePack item, int pathDevId, bool isForRead)
		{
			return File_GetStream(Directory_GetRelativePath(PathManagerDirectories.Data), string.Format("LP_{0}.{1}", item.Id, _LanguagePack_PathDevId_Extension(pathDevId)), isForRead);
		}
		public static void File_LanguagePack_Delete(LanguagePack item, int pathDevId)
		{
			File_Delete(Directory_GetRelativePath(PathManagerDirectories.Data), string.Format("LP_{0}.{1}", item.Id, _LanguagePack_PathDevId_Extension(pathDevId)));
		}
		#endregion ...

		public static string GetUrl(PathManagerUrls url)
		{
			// The host comes from the GAME_DOWNLOADS_URL environment variable, with a fixed host
			// used when it is unset.
			string strHost = System.Environment.GetEnvironmentVariable("GAME_DOWNLOADS_URL") ?? "http://downloads.example";

			string path = string.Format("{0}/YourBand/", strHost);

			// Bundles gives ".../YourBand/Bundles_8.json", the platform-dependent base gives
			// ".../YourBand/v8/Android/", BundleBase keeps ".../YourBand/", and any other value
			// gives an empty string.
			switch (url)
			{
				case PathManagerUrls.Bundles:
					path += string.Format("Bundles_{0}.json", BundlesVersion);
					break;
				case PathManagerUrls.BundleBase_PlatformDependent:
					path += string.Format("v{0}/Android/", BundlesVersion);
					break;
				case PathManagerUrls.BundleBase:
					break;
				default:
					path = string.Empty;
					break;
			}


			return path;
		}

		public static string GetUrl_Bundle(DataItem_Bundle item, int pathDevId)
		{

			// Only pathDevId 1 uses the versioned Android folder. Id 12 with type 2 gives
			// "{host}/YourBand/12.jpg", whose name has no version prefix, unlike the local file.
			string url = string.Format("{0}{1}.{2}", GetUrl(pathDevId == BundlePathType_Android ? PathManagerUrls.BundleBase_PlatformDependent : PathManagerUrls.BundleBase), item.Id, _Bundle_PathDevId_Extension(pathDevId));


			// Printed only once a LogManager Update has enabled debug output.
			LogManager.Log(url);
			return url;
		}
	}
}
