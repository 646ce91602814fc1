/*
 * Builds platform-specific folder paths and URLs for asset bundles kept under an "AssetBundles"
 * subfolder. GetStreamingAssetsPath gives the read-only base folder and GetPersistentDataPath the
 * writable one, each ending in a slash. AppendFileProtocal turns such a path into a URL for
 * loading, and GetPlatformName gives the platform folder name. Every method reads
 * UnityEngine.Application at call time, so nothing is cached.
 */
using System;
using System.Text;
using System.IO;

namespace AssetBundles
{
	public class Utility
	{
		/// <summary>
		/// Subfolder name appended to each base path and to the Android jar URL.
		/// </summary>
		public const string AssetBundlesOutputPath = "AssetBundles";
		
		/// <summary>
		/// 获取平台名称
		/// </summary>
		public static string GetPlatformName()
		{
			// Yields null on any platform not listed below, for example Linux players.
			return GetPlatformForAssetBundles(UnityEngine.Application.platform);
		}

		/// <summary>
		/// 根据平台获取目标平台名称
		/// </summary>
		/// <param name="target">Target.</param>
		private static string GetPlatformForAssetBundles(UnityEngine.RuntimePlatform target)
		{
			// Editor and player of the same desktop OS share one name, Windows or OSX.
			switch (target)
			{
				case UnityEngine.RuntimePlatform.Android:
					return "Android";
				case UnityEngine.RuntimePlatform.IPhonePlayer:
					return "iOS";
				case UnityEngine.RuntimePlatform.WebGLPlayer:
					return "WebGL";
				case UnityEngine.RuntimePlatform.WindowsPlayer:
				case UnityEngine.RuntimePlatform.WindowsEditor:
					return "Windows";
				case UnityEngine.RuntimePlatform.OSXEditor:
				case UnityEngine.RuntimePlatform.OSXPlayer:
					return "OSX";
				default:
					return null;
			}
		}

		/// <summary>
		/// 根据平台获取拼接“AssetBundles输出路径”后的路径
		/// </summary>
		public static string GetStreamingAssetsPath()
		{
			string path;
			switch (UnityEngine.Application.platform)
			{
				// The '!' separates the APK file named by dataPath from the entry inside it,
				// giving for example <dataPath>!/assets/AssetBundles/.
				case UnityEngine.RuntimePlatform.Android:
					// Note:直接返回"Jar内部路径"
					path = string.Format("{0}!/assets/{1}/",
					                             UnityEngine.Application.dataPath,
					                             AssetBundlesOutputPath);
					break;

				case UnityEngine.RuntimePlatform.WebGLPlayer:
					path = string.Format("{0}/{1}/",
					                              UnityEngine.Application.streamingAssetsPath,
					                              AssetBundlesOutputPath);
					break;

				case UnityEngine.RuntimePlatform.IPhonePlayer:
					// On iOS the streaming assets content sits under Raw inside dataPath.
					path = string.Format("{0}/Raw/{1}/",
												UnityEngine.Application.dataPath,
												AssetBundlesOutputPath);
					break;

				// WindowsPlayer falls through to default, so Windows, OSX and the editor all use
				// streamingAssetsPath directly.
				case UnityEngine.RuntimePlatform.WindowsPlayer:
				default:
					path = string.Format("{0}/{1}/",
					                              UnityEngine.Application.streamingAssetsPath,
					                              AssetBundlesOutputPath);
					break;
			}

			return path;
		}


		public static string GetPersistentDataPath()
		{
			string path;
			switch (UnityEngine.Application.platform)
			{
				// Every branch yields the same persistentDataPath/AssetBundles/ form.
				case UnityEngine.RuntimePlatform.Android:
				case UnityEngine.RuntimePlatform.IPhonePlayer:
					path = string.Format("{0}/{1}/",
																UnityEngine.Application.persistentDataPath,
																AssetBundlesOutputPath);
					break;
				case UnityEngine.RuntimePlatform.WindowsPlayer:
					path = string.Format("{0}/{1}/",
																UnityEngine.Application.persistentDataPath,
																AssetBundlesOutputPath);
					break;

				case UnityEngine.RuntimePlatform.WebGLPlayer:
				default:
					path = string.Format("{0}/{1}/",
																UnityEngine.Application.persistentDataPath,
																AssetBundlesOutputPath);
					break;
			}

			return path;
		}

		/// <summary>
		/// 拼接“file://”协议
		/// </summary>
		/// <param name="path">Path.</param>
		public static string AppendFileProtocal(string path, bool bIsStreaming = false)
		{
			string resultPath;
			switch (UnityEngine.Application.platform)
			{
				// With bIsStreaming set on Android, the path argument is ignored and the jar URL
				// is rebuilt from dataPath, matching the Android form of GetStreamingAssetsPath.
				case UnityEngine.RuntimePlatform.Android:
					// 开启Unity协程会使用www进行异步加载StreamingAssets路径或WebRequest加载指定路径
					// 故StreamingAssetsPath路径方式必须使用"Jar协议",至于localPath使用file协议
					if(bIsStreaming)
						resultPath = string.Format("jar:file://{0}!/assets/{1}/",
							UnityEngine.Application.dataPath,
							AssetBundlesOutputPath);
					else
						resultPath = "file://" + path;
					break;

				default:
					resultPath = "file://" + path;
					break;
			}

			return resultPath;
		}

		/// <summary>
		/// 转换为"全小写"
		/// </summary>
		/// <param name="stringBuilder">String builder.</param>
		public static void ToLower(StringBuilder stringBuilder)
		{
			char currentChar;
			// Length is read only once, which holds because the loop only replaces characters and
			// never changes the length; the builder is changed in place.
			for (int index = 0, length = stringBuilder.Length;
				index < length;
					index += 1)
			{
				currentChar = stringBuilder[index];
				// Only upper-case letters are rewritten, by char.ToLower, which follows the
				// current culture.
				if (char.IsUpper(currentChar))
					stringBuilder[index] = char.ToLower(currentChar);
			}
		}
	}
}
