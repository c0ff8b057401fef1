/*
 * Checks for and downloads resource patches into the app's persistent data folder, keeping all
 * progress in static fields that the steps share. Init reads the version settings from the bundled
 * GameInfo text first. The CheckUpdate coroutine then asks the environment config server for the
 * server addresses and reconciles the local version file. It asks the auth server for the target
 * minor version and parses the update list into files to fetch and files to delete. UpdateGame
 * then downloads and MD5-checks each file, appending finished names to a journal so a restarted
 * run skips them, applies the deletions and finally writes the new version.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Resources;
using System.Text;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using SimpleJSON;
using UnityEngine;

public static class CheckGameUpdate
{
	/// <summary>
	/// Operation tag taken from the first column of an update-list line: "+" maps to ADD, "-" to
	/// DEL and "=" to REP; anything else stays NONE and is logged as an error.
	/// </summary>
	private enum CGU_TYPE
	{
		CGUT_NONE					= 0,
		CGUT_ADD					= 1,
		CGUT_DEL					= 2,
		CGUT_REP					= 3,
    }
    
	/// <summary>
	/// Expected uppercase or lowercase MD5 hex string and declared byte length for one file to
	/// download; the length feeds the byte totals and progress.
	/// </summary>
	private struct CGUModifyFile
	{
		public CGUModifyFile(string fc, uint fl)
		{
            fileChecksum    = fc;
            fileLength      = fl;
        }
    
		public string fileChecksum;
		public uint fileLength;
    }

	/// <summary>
	/// Base URL for per-file downloads, set only after an update list was fetched and parsed; while
	/// null, UpdateGame skips the download loop entirely.
	/// </summary>
	private static string s_updateURLPath						= null;
	
	/// <summary>
	/// Both server addresses are filled from the environment config JSON ("resourceIP", "authIP")
	/// and used as raw prefixes when building request URLs.
	/// </summary>
	public static string RESOURCE_SERVER						= string.Empty;
	public static string AUTH_SERVER                            = string.Empty;
	
	private static Dictionary<string, CGUModifyFile> s_modifyFiles	    = new Dictionary<string, CGUModifyFile>();
	private static List<string> s_delFiles							    = new List<string>();

	/// <summary>
	/// Sum of declared lengths of every ADD and REP entry; a name listed twice keeps only its last
	/// entry in s_modifyFiles, but both lengths are added here.
	/// </summary>
	private static uint s_allBytesLength							= 0;
	
	private static string s_version									= null;
	
	/// <summary>
	/// Minor version installed on the device, as opposed to s_dstResourceVersion, which is the
	/// target minor version returned by the auth server.
	/// </summary>
	private static string s_nowResourceVersion						= null;
	private static string s_dstResourceVersion						= null;
	private static string s_minorVersionInGameInfo					= null;

	/// <summary>
	/// Name of the file in persistentDataPath that stores "mainVersion&amp;minorVersion";
	/// DeletePatchFiles spares a file with this name.
	/// </summary>
	private static string s_resourceVersionFile						= string.Empty;

	private static string s_envCfgServer                            = string.Empty;

	/// <summary>
	/// Number of failures after which errorCallback receives an error code; the retry loops
	/// themselves keep going after that point.
	/// </summary>
	private static int RETRYCOUNT									= 20;
	private static readonly string s_downloadedFilesName            = "123o277630.bytes";
	/// <summary>
	/// Journal of downloaded file names, one per line: read into the set at start, appended to
	/// through the open stream as each file is saved.
	/// </summary>
	private static HashSet<string> s_downloadedFiles				= new HashSet<string>();
	private static FileStream s_downloadedFile						= null;
	
	/// <summary>
	/// Each line is trimmed; a line starting with "#" is skipped, and the rest is split on tabs
	/// into key and value. Keys not listed here are ignored, and a repeated key overwrites the
	/// earlier value. For example, "version\t1.2" sets s_version to "1.2".
	/// </summary>
	public static void Init()
	{
		TextAsset gameInfoText		= Resources.Load<TextAsset>("GameInfo");
		
		if(gameInfoText == null)
		{
			Debug.LogError("No GameInfo!!!!");
			return;
		}
		
		// Splits only on "\r\n", so a GameInfo saved with bare "\n" endings arrives as a single
		// line and only its first pair can match.
		string[] infosPerLine			= gameInfoText.text.Split(new string[] {"\r\n"}, StringSplitOptions.None);
		int infosPerLineCount			= infosPerLine.Length;
		
		for(int i = 0; i < infosPerLineCount; ++i)
		{
			string lineStr				= infosPerLine[i].Trim();
			if (lineStr.StartsWith("#"))
			{
                continue;
            }

            string[] partInfo			= lineStr.Split(new string[]{ "\t" }, StringSplitOptions.None);
			
			if(partInfo.Length >= 2)
			{
                if (partInfo[0] == "envCfgServer")
                {
                    s_envCfgServer      = partInfo[1];
                }
                else if (partInfo[0] == "version")
				{
                    s_version           = partInfo[1];
                }
                else if (partInfo[0] == "minorVersionName")
				{
                    s_resourceVersionFile = partInfo[1];
                }
                else if (partInfo[0] == "androidMinorVersion")
				{
                    s_minorVersionInGameInfo = partInfo[1];
                }
            }
        }
    }

	/// <summary>
	/// Returns true as soon as one UTF-8 byte is neither a tab (9) nor a space (32); "" and "\t \t"
	/// both give false.
	/// </summary>
	private static bool IsStringEffective(string str)
	{
		byte[] bytes				= System.Text.Encoding.UTF8.GetBytes(str);
		for(int i = 0; i < bytes.Length; ++i)
		{
			if((bytes[i] != 9) && (bytes[i] != 32))
			{
				return true;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Each non-blank line is tab-separated as op, name, checksum, length, for example
	/// "=\tdata/a.bytes\t9F...\t1024". Such a line stores the checksum with 1024 in
	/// s_modifyFiles["data/a.bytes"] and adds 1024 to the total. "-\told.bytes" only queues a
	/// deletion. Fields after the fourth are ignored.
	/// </summary>
	private static void ParseUpdateInfo(string text)
	{
		string[] lines				= text.Split(new string[] {"\n"}, StringSplitOptions.None);
		int linesCount				= lines.Length;
		for(int i = 0; i < linesCount; ++i)
		{
			string effectiveStr     = lines[i].Trim();
			
			if(IsStringEffective(effectiveStr))
			{
				CGU_TYPE tmpType	= CGU_TYPE.CGUT_NONE;
				string[] partInfo	= effectiveStr.Split(new string[]{ "\t" }, StringSplitOptions.None);
				int partInfoCount	= partInfo.Length;
				string tmpName		= null;
				string tmpCheckSum	= null;
				uint tmpValue		= 0;
				
				for(int j = 0; j < partInfoCount; ++j)
				{
					// Each field is unescaped first, so escape sequences such as "\t" written in
					// the list become real characters in names and checksums.
					string s		= Regex.Unescape(partInfo[j]);
					if(j == 0)
					{
						if(s == "+")
						{
							tmpType	= CGU_TYPE.CGUT_ADD;
						}
						else if(s == "-")
						{
							tmpType	= CGU_TYPE.CGUT_DEL;
						}
						else if(s == "=")
						{
							tmpType	= CGU_TYPE.CGUT_REP;
						}
					}
					else if(j == 1)
					{
						tmpName		= s;
					}
					else if(j == 2)
					{
						tmpCheckSum	= s;
					}
					else if(j == 3)
					{
                        // A missing or empty length column leaves the length at 0; a non-numeric
                        // value makes Convert.ToUInt32 throw a FormatException out of this method.
                        if (!string.IsNullOrEmpty(s))
                        {
                            tmpValue    = Convert.ToUInt32(s);
                        }
                    }
                }

				bool logError		= false;
				if(!string.IsNullOrEmpty(tmpName))
				{
					// ADD and REP are handled identically: both require a checksum and overwrite
					// any earlier entry of the same name.
					if(tmpType == CGU_TYPE.CGUT_ADD)
					{
						if(!string.IsNullOrEmpty(tmpCheckSum))
						{
							s_modifyFiles[tmpName] = new CGUModifyFile(tmpCheckSum, tmpValue);
							
							s_allBytesLength += tmpValue;
						}
						else
						{
							logError = true;
						}
					}
					else if(tmpType == CGU_TYPE.CGUT_DEL)
					{
						s_delFiles.Add(tmpName);
					}
					else if(tmpType == CGU_TYPE.CGUT_REP)
					{
						if(!string.IsNullOrEmpty(tmpCheckSum))
						{
							s_modifyFiles[tmpName] = new CGUModifyFile(tmpCheckSum, tmpValue);
							
							s_allBytesLength += tmpValue;
						}
						else
						{
							logError = true;
						}
					}
					else
					{
						logError = true;
					}
				}
				else
				{
					logError				= true;
				}
				
				if(logError)
				{
					Debug.LogError("Parse update info error! " + effectiveStr);
				}
			}
		}
	}
	
	/// <summary>
	/// Deletes every top-level file in the folder except the version file, comparing names
	/// case-insensitively. The journal file is deleted too. Each file delete is retried up to
	/// RETRYCOUNT times, with each failure logged. All subfolders are then removed recursively,
	/// without retries.
	/// </summary>
	private static void DeletePatchFiles(string path)
	{
        DirectoryInfo directoryInfo				= new DirectoryInfo(path);
        
		foreach (string filePath in Directory.GetFiles(directoryInfo.FullName))
		{
			string fileName						= Path.GetFileName(filePath);
            if (string.Compare(s_resourceVersionFile, fileName, true) != 0)
			{
				int retryCount						= 0;
				while(true)
				{
					try
					{
                        File.Delete(filePath);
                        
						break;
					}
					catch(Exception e)
					{
						Debug.LogError(string.Format("Delete {0} Failed!! {1}", filePath, e.Message));
						if(++retryCount >= RETRYCOUNT)
						{
							break;
						}
					}
				}
			}
		}
		
        foreach(DirectoryInfo tmpDir in directoryInfo.GetDirectories())
        {
            tmpDir.Delete(true);
        }
	}

	/// <summary>
	/// Runs three network phases with progress reported at 0.3, 0.6 and 1.0: environment config,
	/// version check, then the update list. Errors go to errorCallback, and success is signalled
	/// with UEC_NOERROR after each phase. The declared byte total goes to bytesCountCallback just
	/// before the final progress.
	/// </summary>
	public static IEnumerator CheckUpdate(Callback<float> checkCall,
                                          Callback<AssetUpdateLevel.UpdateErrorCode> errorCallback,
                                          Callback<uint> bytesCountCallback)
	{
        string        channelId     = string.Empty;
		string      platform      = "android";

        int oldRetryCount                   = 0;
        int retryCount                      = 0;
		
        string dirName                      = null;

        // Repeats until the config response names both servers; there is no upper bound on
        // attempts, only a one-time error report.
        while (true)
        {
            WWW envWWW                      = new WWW(string.Format("{0}?platform={1}&mainVersion={2}&channelID={3}", 
                                                                    s_envCfgServer,
                                                                    platform,
                                                                    s_version,
                                                                    channelId));
            yield return envWWW;

            if (!string.IsNullOrEmpty(envWWW.error))
            {
                yield return null;

                // Comparing old and new counts reports the error exactly once, on the step from
                // RETRYCOUNT-1 to RETRYCOUNT; with 20, the 20th failure reports and later ones
                // retry silently.
                oldRetryCount   = retryCount;
                ++retryCount;
                if (oldRetryCount < RETRYCOUNT)
                {
                    if (retryCount >= RETRYCOUNT)
                    {
                        errorCallback(AssetUpdateLevel.UpdateErrorCode.UEC_CHECKERROR);
                    }
                }

                continue;
            }

            JSONNode envJsonNode        = JSONNode.Parse(envWWW.text);

			RESOURCE_SERVER					= (string)envJsonNode["resourceIP"];
			AUTH_SERVER						= (string)envJsonNode["authIP"];
            dirName                         = (string)envJsonNode["downloadDir"];

            if (string.IsNullOrEmpty(RESOURCE_SERVER) || string.IsNullOrEmpty(AUTH_SERVER))
            {
                // This counter is shared with the transport failures above, and the error is
                // reported only when it lands exactly on RETRYCOUNT.
                if (++retryCount == RETRYCOUNT)
                {
                    errorCallback(AssetUpdateLevel.UpdateErrorCode.UEC_CHECKERROR);
                }

                continue;
            }
            
			checkCall(0.3f);
            errorCallback(AssetUpdateLevel.UpdateErrorCode.UEC_NOERROR);

            break;
        }


        // Without a main version or a built-in minor version, the version check is skipped: zero
        // bytes and full progress are reported, and s_updateURLPath stays null.
        if (string.IsNullOrEmpty(s_version) || string.IsNullOrEmpty(s_minorVersionInGameInfo))
        {
            bytesCountCallback(0);
            checkCall(1f);

            yield break;
        }

        WWW loadVersionWww          = null;
        oldRetryCount               = 0;
        retryCount                  = 0;

        // The version file holds "main&minor", for example "1.2&5", which gives a main version of
        // 1.2 and an installed minor version of 5. A value without "&" is taken as the minor
        // version alone, which leaves the main version null.
        string versionPath          = Path.Combine(Application.persistentDataPath, s_resourceVersionFile);
        if (File.Exists(versionPath))
        {
            while (true)
            {
                using (FileStream file = new FileStream(versionPath, FileMode.Open, FileAccess.ReadWrite))
                {
                    if (file == null)
                    {
                        yield return null;
                        continue;
                    }

                    string mainVersion  = null;

                    int len				= (int)file.Length;
                    byte[] read			= new byte[len];
                    file.Read(read, 0, len);

                    string sRead		= System.Text.Encoding.UTF8.GetString(read).Trim();
                    if (!string.IsNullOrEmpty(sRead))
                    {
                        string[] sReads = sRead.Split('&');
                        if (sReads.Length > 1)
                        {
                            mainVersion = sReads[0];
                            s_nowResourceVersion = sReads[1];
                        }
                        else
                        {
                            s_nowResourceVersion = sRead;
                        }

                        if (string.IsNullOrEmpty(s_nowResourceVersion))
                        {
                            s_nowResourceVersion = s_minorVersionInGameInfo;
                        }
                    }
                    
                    // A missing or different stored main version means the app build changed. The
                    // installed minor version resets to the built-in one, the file is rewritten
                    // and the old patch files are wiped.
                    if (string.IsNullOrEmpty(mainVersion) || !mainVersion.Equals(s_version))
                    {
                        s_nowResourceVersion = s_minorVersionInGameInfo;

                        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(string.Format("{0}&{1}", s_version, s_nowResourceVersion));
                        file.Seek(0, SeekOrigin.Begin);

                        file.Write(bytes, 0, bytes.Length);
                        // Truncates the file after the rewrite, so leftover bytes from a longer
                        // old content are removed.
                        file.SetLength(bytes.Length);
                        yield return null;

                        // Runs while the version file is still open; the file survives only
                        // because DeletePatchFiles skips it by name.
                        DeletePatchFiles(Application.persistentDataPath);
                    }
                }

                break;
            }
		}
		else
		{
            // First run with no version file: start from the built-in minor version, clear the
            // folder, then create the file.
            s_nowResourceVersion = s_minorVersionInGameInfo;
            yield return null;
                
            DeletePatchFiles(Application.persistentDataPath);

            while (true)
            {
                using (FileStream file = new FileStream(versionPath, FileMode.Create, FileAccess.Write))
                {
                    if (file == null)
                    {
                        yield return null;
                        continue;
                    }

                    byte[] bytes = System.Text.Encoding.UTF8.GetBytes(string.Format("{0}&{1}", s_version, s_nowResourceVersion));
                    file.Write(bytes, 0, bytes.Length);
                }

                break;
            }
        }

        // platform is the local constant "android" and is never reassigned, so this branch runs.
        if (!string.IsNullOrEmpty(platform))
		{
            oldRetryCount   = 0;
            retryCount      = 0;

            while (true)
            {
                // AUTH_SERVER is used as a raw prefix, so "checkVersion" is appended directly to
                // whatever the config returned.
                loadVersionWww  = new WWW(string.Format("{0}checkVersion?platform={1}&mainVersion={2}&minorVersion={3}&channelID={4}",
                                                         AUTH_SERVER,
                                                         platform,
                                                         s_version,
                                                         s_nowResourceVersion,
                                                         channelId));
                yield return loadVersionWww;
                
				if (!string.IsNullOrEmpty(loadVersionWww.error))
				{
                    yield return null;

                    oldRetryCount = retryCount;
                    ++retryCount;
                    if (oldRetryCount < RETRYCOUNT)
                    {
                        if (retryCount >= RETRYCOUNT)
                        {
                            errorCallback(AssetUpdateLevel.UpdateErrorCode.UEC_CHECKERROR);
                        }
                    }

                    continue;
                }

				checkCall(0.6f);
                errorCallback(AssetUpdateLevel.UpdateErrorCode.UEC_NOERROR);

                break;
            }

            JSONNode jsonNode			= JSONNode.Parse(loadVersionWww.text);
            string updateFile			= (string)jsonNode["updateFile"];
            s_dstResourceVersion		= (string)jsonNode["minorVersion"];

            string mainVersionInServer = (string)jsonNode["mainVersion"];
            // A different main version on the server shows the overdue alert with linkUrl and ends
            // the coroutine, without calling bytesCountCallback or the final checkCall.
            if (mainVersionInServer != s_version)
            {
                string linkURL      = (string)jsonNode["linkUrl"];
                AssetUpdateLevel.ShowOverdueAlert(linkURL);

                yield break;
            }

            // The update list is fetched only when the response names both a list file and a
            // target minor version; otherwise totals stay 0 and nothing is queued.
            if (!string.IsNullOrEmpty(updateFile) && !string.IsNullOrEmpty(s_dstResourceVersion))
            {
                s_dstResourceVersion    = s_dstResourceVersion.Trim();

                oldRetryCount           = 0;
                retryCount              = 0;
                while(true)
                {
                    // List URL is RESOURCE_SERVER + downloadDir + "/" + updateFile.
                    loadVersionWww  = new WWW(string.Format("{0}{1}/{2}", RESOURCE_SERVER, dirName, updateFile));
                    yield return loadVersionWww;
                
                    if(!string.IsNullOrEmpty(loadVersionWww.error))
                    {
                        yield return null;

                        oldRetryCount   = retryCount;
                        ++retryCount;
                        if(oldRetryCount < RETRYCOUNT)
                        {
                            if(retryCount >= RETRYCOUNT)
                            {
                                errorCallback(AssetUpdateLevel.UpdateErrorCode.UEC_CHECKERROR);
                            }
                        }
                   
                        continue;
                    }
                    
                    errorCallback(AssetUpdateLevel.UpdateErrorCode.UEC_NOERROR);
                    
                    break;
                }
                
                ParseUpdateInfo(loadVersionWww.text);

                // File URLs become this prefix plus each list name, for example RESOURCE_SERVER +
                // dir + "/6/" + "data/a.bytes".
                s_updateURLPath		    = string.Format("{0}{1}/{2}/", RESOURCE_SERVER, dirName, s_dstResourceVersion);
            }
        }

        bytesCountCallback(s_allBytesLength);
        checkCall(1f);
    }


    /// <summary>
    /// Both paths are normalized to full paths, and the root gets exactly one trailing separator,
    /// so "/data/app" does not match "/data/app2/x". The comparison is ordinal and therefore
    /// case-sensitive.
    /// </summary>
    private static bool IsInsideFolder(string baseDir, string path)
    {
        string root = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        return Path.GetFullPath(path).StartsWith(root, StringComparison.Ordinal);
    }

    /// <summary>
    /// Produces the 32-character uppercase hex MD5 of the bytes; callers compare it to the list
    /// checksum case-insensitively.
    /// </summary>
    private static string GetMD5(byte[] bytes)
    {
        MD5 md5		                = MD5.Create();
        byte[] md5Bytes             = md5.ComputeHash(bytes);
        md5.Dispose();

        StringBuilder sBuilder      = new StringBuilder();

        // Loop through each byte of the hashed data  
        // and format each one as a hexadecimal string.
        for (int i = 0; i < md5Bytes.Length; i++)
        {
            sBuilder.Append(md5Bytes[i].ToString("X2"));
        }

        return sBuilder.ToString();
    }

    /// <summary>
    /// Loads the journal's trimmed, non-empty lines into s_downloadedFiles, then opens the journal
    /// for appending. Append mode creates the file if it is absent. The stream stays open until
    /// UpdateGame finishes or Close is called.
    /// </summary>
    private static void ParseDownloadedFile()
	{
		byte[] bytes				= null;
		string downloadedFilesPath = Path.Combine(Application.persistentDataPath, s_downloadedFilesName);
        if (File.Exists(downloadedFilesPath))
		{
			using(FileStream file = new FileStream(downloadedFilesPath, FileMode.Open, FileAccess.Read))
            {
                if (file != null)
				{
					int len			= (int)file.Length;
					bytes			= new byte[len];

					file.Read(bytes, 0, len);
				}
			}
		}

		if(bytes != null)
		{
			string str				= System.Text.Encoding.UTF8.GetString(bytes);

			if(!string.IsNullOrEmpty(str))
			{
				string[] lines				= str.Split(new string[] {"\n"}, StringSplitOptions.None);
				int linesCount				= lines.Length;
				for(int i = 0; i < linesCount; ++i)
				{
					string effectiveStr     = lines[i].Trim();

					if (!string.IsNullOrEmpty(effectiveStr))
					{
						s_downloadedFiles.Add(effectiveStr);
					}
				}
			}
		}

		s_downloadedFile			= new FileStream(downloadedFilesPath, FileMode.Append, FileAccess.Write);
	}

    public static IEnumerator UpdateGame(Callback<float, uint> callback, Callback<AssetUpdateLevel.UpdateErrorCode> errorCallback)
    {
        if (!string.IsNullOrEmpty(s_updateURLPath))
        {
			ParseDownloadedFile();
			
            int num                     = s_modifyFiles.Count;
            // With no files, num is 0 and the float division gives infinity rather than throwing;
            // the loop then has nothing to run.
            float oneDivNum             = 1.0f / num;

            float progress              = 0;
            int i                       = 0;

            uint allDownloadedLength    = 0;
            
			foreach (KeyValuePair<string, CGUModifyFile> kvp in s_modifyFiles)
			{
				float nowProgress       = i * oneDivNum;
                CGUModifyFile mfInfo    = kvp.Value;
                ++i;

				// Names already in the journal are not downloaded again; their declared length is
				// still counted so the byte total stays consistent.
				if(s_downloadedFiles.Contains(kvp.Key))
				{
					progress            = nowProgress + oneDivNum;
					if (progress >= 1.0f)
                    {
                        progress        = 0.99f;
                    }
					allDownloadedLength+= mfInfo.fileLength;
					if(allDownloadedLength > s_allBytesLength)
					{
						allDownloadedLength = s_allBytesLength;
					}

					callback(progress, allDownloadedLength);
					continue;
				}
	
                int oldRetryCount   = 0;
                int retryCount      = 0;

                while (true)
                {
					// Starts from the bytes completed before this file; bytesDownloaded of the
					// current request is added while it runs.
					uint downloadedLength		= allDownloadedLength;

                    string url                  = s_updateURLPath + kvp.Key;
                    WWW www		                = new WWW(url);

                    while (!www.isDone)
                    {
                        if (callback != null)
                        {
                            progress                  = nowProgress + www.progress * oneDivNum;
                            if (progress >= 1.0f)
                            {
                                progress        = 0.99f;
                            }

							if (www.bytesDownloaded > 0)
							{
								downloadedLength = allDownloadedLength + (uint)www.bytesDownloaded;
							}
							
							if(downloadedLength > s_allBytesLength)
							{
								downloadedLength = s_allBytesLength;
							}
							callback(progress, downloadedLength);
                        }
                        yield return null;
                    }
                    
					// A failed request re-creates the download; the error is reported once when
					// the count reaches RETRYCOUNT, and retries then continue.
					if (!string.IsNullOrEmpty(www.error))
					{
                        oldRetryCount   = retryCount;
                        ++retryCount;
                        if (oldRetryCount < RETRYCOUNT)
                        {
                            if (retryCount >= RETRYCOUNT)
                            {
                                errorCallback(AssetUpdateLevel.UpdateErrorCode.UEC_DOWNLOADERROR);
                            }
                        }

                        continue;
                    }

                    string md5              = GetMD5(www.bytes); 
                    // A checksum mismatch logs both values and downloads the file again.
                    if (string.Compare(md5, mfInfo.fileChecksum, StringComparison.OrdinalIgnoreCase) != 0)
                    {
                        Debug.LogError("MD5 is not the same! computed md5: " + md5 + " md5 in http: " + mfInfo.fileChecksum);

                        if (++retryCount == RETRYCOUNT)
                        {
                            errorCallback(AssetUpdateLevel.UpdateErrorCode.UEC_DOWNLOADERROR);
                        }

                        continue;
                    }

                    // Only the last URL segment is kept, so a list name like "data/a.bytes" is
                    // saved as persistentDataPath/a.bytes.
                    string fileName         = Path.GetFileName(url);
                    while (true)
                    {
                        using (FileStream  file = new FileStream(Path.Combine(Application.persistentDataPath, fileName),
                                                                 FileMode.Create, FileAccess.Write))
                        {
                            if (file == null)
                            {

                                yield return null;
                                continue;
                            }
							
                            file.Write(www.bytes, 0, www.bytes.Length);
                        }

						// The name is journaled only after its bytes are written, so an
						// interrupted run re-downloads at most the file in progress.
						s_downloadedFiles.Add(kvp.Key);
						if(s_downloadedFile != null)
						{
							string toWrite		= string.Format("{0}\n", kvp.Key);
							byte[] writeBytes	= System.Text.Encoding.UTF8.GetBytes(toWrite);
							s_downloadedFile.Write(writeBytes, 0, writeBytes.Length);
						}

                        errorCallback(AssetUpdateLevel.UpdateErrorCode.UEC_NOERROR);
                        allDownloadedLength += mfInfo.fileLength;
						if(allDownloadedLength > s_allBytesLength)
						{
							allDownloadedLength = s_allBytesLength;
						}

                        break;
                    }

                    break;
                }
            }
        }

        // Deletions run even when nothing was downloaded; any list path that resolves outside
        // persistentDataPath is logged and skipped.
        int delNum  = s_delFiles.Count;

        for (int j = 0; j < delNum; ++j)
        {
            string delPath = Path.Combine(Application.persistentDataPath, s_delFiles[j]);
            if (!IsInsideFolder(Application.persistentDataPath, delPath))
            {
                Debug.LogError("Invalid delete path: " + s_delFiles[j]);
                continue;
            }

            File.Delete(delPath);
        }

		// Records the target minor version as installed, so the next check starts from it.
		if (!string.IsNullOrEmpty(s_dstResourceVersion))
		{
            s_nowResourceVersion = s_dstResourceVersion;

            string versionPath = Path.Combine(Application.persistentDataPath, s_resourceVersionFile);
            while (true)
            {
                using (FileStream file = new FileStream(versionPath, FileMode.Create, FileAccess.Write))
                {
                    if (file == null)
                    {
                        yield return null;
                        continue;
                    }

                    byte[] bytes = System.Text.Encoding.UTF8.GetBytes(string.Format("{0}&{1}",s_version, s_dstResourceVersion));
                    file.Write(bytes, 0, bytes.Length);
                }

                break;
            }
        }

		// The journal stream must be closed before the file can be deleted below.
		if(s_downloadedFile != null)
		{
			s_downloadedFile.Dispose();
			s_downloadedFile.Close();
			s_downloadedFile			= null;
		}

		// Deleting the journal is retried once per frame until it succeeds, so a completed update
		// leaves no journal to resume from.
		while(true)
		{
			yield return null;
			try
			{
				File.Delete(Path.Combine(Application.persistentDataPath, s_downloadedFilesName));
				break;
			}
			catch(Exception e)
			{
				Debug.LogError(string.Format("Delete {0} Failed!! {1}", s_downloadedFilesName, e.Message));
			}
		}
		
        if (callback != null)
        {
            callback(1.0f, s_allBytesLength);
        }
    }

	/// <summary>
	/// Pushes buffered journal lines to disk, so names of files saved so far are kept if the
	/// process ends mid-update.
	/// </summary>
	public static void Flush()
	{
		if(s_downloadedFile != null)
		{
			s_downloadedFile.Flush();
		}
	}

	/// <summary>
	/// Releases the journal stream without deleting the file, so a later UpdateGame run can still
	/// skip the listed files.
	/// </summary>
	public static void Close()
	{
		if(s_downloadedFile != null)
		{
			s_downloadedFile.Dispose();
			s_downloadedFile.Close();
			s_downloadedFile			= null;
		}
	}
}
