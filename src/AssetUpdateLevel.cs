/*
 * Drives a loading screen that checks for asset updates, downloads them, and then runs staged game
 * initialization before entering the game. Awake loads status strings from a tab-separated "txt"
 * resource, finds UI nodes by child path, and Start runs the CheckGameUpdate check coroutine with
 * callbacks for check progress, error codes and total byte count. When the check reaches 1, the
 * download coroutine reports progress and byte counts, from which a KB/S speed is derived for the
 * status label. Update then moves the state from Finish through three loading stages fed by
 * InitGameConfigCallback, and finally adds GameDriver. A static instance reference lets other code
 * show an update-required alert while this screen exists.
 */
using UnityEngine;
using System;


public class AssetUpdateLevel : MonoBehaviour
{
	public enum UpdateErrorCode
	{
		UEC_NOERROR,
		UEC_CHECKERROR,
		UEC_DOWNLOADERROR,
	}
	/// <summary>
	/// Multiplier turning bytes into kilobytes, e.g. 2048 * (1/1024) = 2 KB.
	/// </summary>
	static private float s_1divideby1024 = 1 / 1024.0f;
	private Transform m_tf_transform;
	private UILabel m_lbl_stateInfo;
	private UISlider m_sl_progressBar;
	/// <summary>
	/// Screen phases, advanced by Update and the callbacks in declared order from Checking to
	/// Entering; GetInfoByState maps most of them to a status string.
	/// </summary>
	private enum State
	{
		Checking,
		Downloading,
		Finish,

		Loading1,
		Loading2,
		Loading3,
		EnterGame,
		Entering,
	}
	private GameObject m_go_assetUpdate;
	private GameObject m_go_beldaliaLogo;
	private GameObject m_go_cocoLogo;
	private GameObject m_go_offset;
	private GameObject m_go_alert;			//过期的提示
	private UILabel m_needUpdateLabel;		//需要更新啦！
	private GameObject m_gameObject;

	/// <summary>
	/// s_txtInited is set before the load, so a missing resource is logged once and later calls
	/// return without retrying, leaving every string null. Lines are split on CRLF only. Each
	/// non-comment line is a key, a TAB, then the text, e.g. "Checking\tChecking..."; lines with
	/// fewer than two fields or an unknown key are ignored, and a repeated key keeps its last
	/// value.
	/// </summary>
	public static void Init()
	{
		if(s_txtInited){
			return;
		}
		s_txtInited = true;
		UnityEngine.TextAsset text = UnityEngine.Resources.Load<TextAsset>("txt");
		if(text==null){
			Debug.LogError("No txt!!!!");
			return;
		}
		string[] lines = text.text.Split(new string[]{"\r\n"},StringSplitOptions.None);
		int length =lines.Length;
		for(int i = 0; i<length;i++){
			// Trim runs before the "#" test, so an indented "#" line still counts as a comment.
			string line = lines[i].Trim();
			if( line.StartsWith("#")){
				continue;
			}
			string[] split = line.Split(new string[]{"\t"},StringSplitOptions.None);
			if(split.Length >= 2){
				if(split[0] == "Checking"){
					s_strChecking = split[1];
				}else if(split[0] == "Downloading"){
					s_strDownloading = split[1];
				}else if(split[0] == "Loading1"){
					s_strLoading1 = split[1];
				}else if(split[0] == "Loading2"){
					s_strLoading2 = split[1];
				}else if(split[0] == "Loading3"){
					s_strLoading3 = split[1];
				}else if(split[0] == "CheckError"){
					s_strCheckError = split[1];
				}else if(split[0] == "DownloadError"){
					s_strDownloadError = split[1];
				}else if(split[0] == "CheckUpdate"){
					s_strCheckDownload = split[1];
				}else if(split[0] == "NeedUpdateAndroid"){
					s_txtNeedUpdate = split[1];
				}
			}
		}
	}

    private static bool s_txtInited = false;
    private static string s_strChecking;
    private static string s_strDownloading;
    private static string s_strLoading1;
    private static string s_strLoading2;
    private static string s_strLoading3;
    private static string s_strCheckError;
    private static string s_strDownloadError;
    private static string s_strCheckDownload;
    private static string s_txtNeedUpdate;
    void Awake()
	{
		// Init must run before GetInfoByState below, which reads the loaded strings.
		Init();
		s_activeAssetUpdate = this;
		m_gameObject = gameObject;
		m_tf_transform = transform;
		// The sibling "Camera" under the parent is switched on for this screen.
		m_tf_transform.parent.FindChild("Camera").gameObject.SetActive(true);

		m_lbl_stateInfo = m_tf_transform.FindChild("offset/state_info").GetComponent<UILabel>();
		m_sl_progressBar = m_tf_transform.FindChild("offset/progress_bar").GetComponent<UISlider>();
		m_go_assetUpdate = m_tf_transform.FindChild("AssetUpdate").gameObject;
		m_go_beldaliaLogo = m_tf_transform.FindChild("logo/beldalia").gameObject;
		m_go_cocoLogo = m_tf_transform.FindChild("logo/coco").gameObject;
		m_go_offset = m_tf_transform.FindChild("offset").gameObject;
		m_go_alert = m_tf_transform.FindChild("offset/AlertPrefab").gameObject;
		m_needUpdateLabel = m_tf_transform.FindChild("offset/AlertPrefab/Label_Content").GetComponent<UILabel>();

		// The Yes button only records the click and quits; the stored link is opened later in
		// OnApplicationQuit.
		UIEventListener uie = UIEventListener.Get(m_tf_transform.FindChild("offset/AlertPrefab/button_Yes").gameObject);
		uie.onClick = AlertButtonClick;

		m_go_assetUpdate.SetActive(true);
		m_go_offset.SetActive(true);

		m_go_cocoLogo.SetActive(false);
		m_go_beldaliaLogo.SetActive(false);
		m_levelState = State.Checking;
		m_lbl_stateInfo.text = GetInfoByState(m_levelState);
		
		m_sl_progressBar.value = 0;
		
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		// CheckGameUpdate is initialized here, before Start launches its CheckUpdate coroutine.
		CheckGameUpdate.Init();

		ShowLogo();

		Screen.autorotateToLandscapeLeft = true;
		Screen.autorotateToLandscapeRight = true;
		Screen.autorotateToPortrait = false;
		Screen.autorotateToPortraitUpsideDown = false;
		Screen.orientation = ScreenOrientation.AutoRotation;
	}

	void Start () 
	{
		StartCoroutine(CheckGameUpdate.CheckUpdate(CheckUpdateCallback, SetErrorCode, UpdateBytesCountCallback));
	}


    void KNplatformInit()
    {
        Debug.Log("这里初始化了？");
        AndroidJNIHelper.debug = true;
        SimpleJSON.JSONNode node = new SimpleJSON.JSONClass();
        node["region"] =  "us";
        node["servertype"] =  "production";          /*  Developer, sandbox, production.               */
        node["appid"] =  "YOUR_APP_ID";
        node["appkey"] =  "YOUR_APP_KEY";

        AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
        jo.Call("kick9_unity3d_init_method",node.ToString());
    }

    /// <summary>
    /// With true, sets the shared "AnySDKTool::isInit" flag and shows the logo on the active
    /// instance from s_activeAssetUpdate; with false it does nothing.
    /// </summary>
    public void ShowLogoCall(bool bShowLogo)
    {
		if (bShowLogo)
		{
			ShareDatas.shareDataDict["AnySDKTool::isInit"] = true;
			if (s_activeAssetUpdate != null)
			{
				s_activeAssetUpdate.ShowLogo();
			}
		}
		
    }

	/// <summary>
	/// Turns on the coco logo only; CocoLogoOnFinished swaps it for the beldalia logo, and
	/// TweenOnFinished hides that and shows the update UI.
	/// </summary>
	public void ShowLogo()
	{
		m_go_cocoLogo.SetActive(true);
	}

	/// <summary>
	/// Set in Awake and cleared in OnDestroy, so static callers such as ShowOverdueAlert do nothing
	/// when no screen is alive.
	/// </summary>
	static public AssetUpdateLevel s_activeAssetUpdate;

	private State m_levelState;
	private UpdateErrorCode m_updateErrorCode;

	void OnDestroy()
	{
		s_activeAssetUpdate = null;
		CheckGameUpdate.Close();
	}
	void OnApplicationQuit()
	{
		CheckGameUpdate.Close();
		
		// The URL stored by ShowOverdueAlert opens only when the Yes button was pressed and the
		// URL is non-empty.
		if (m_bClickUpdateBtn && !string.IsNullOrEmpty(m_linkURL))
		{
			Application.OpenURL(m_linkURL);
		}
	}
	void OnApplicationPause(bool pauseStatus) 
	{
		// Flush runs only when the app goes to the background, not on resume.
		if (pauseStatus)
		{
			CheckGameUpdate.Flush();
		}
	}
	/// <summary>
	/// Baseline byte count and time for the speed samples taken in UpdateCallback.
	/// </summary>
	private uint m_lastDownloadedLength = 0u;
	private float m_lastUpdateInternetSpeedTime;
	/// <summary>
	/// Total size text from UpdateBytesCountCallback, inserted as &amp;2 in the downloading string.
	/// </summary>
	private string m_strAllDownloadBytes;
	private uint m_downloadSpeed = 0;

	private string m_linkURL = null;
	private bool m_bClickUpdateBtn = false;

	// Update is called once per frame
	void Update()
	{
		// Escape is the Android back key; holding it quits the app.
		if (Input.GetKey(KeyCode.Escape))
		{
			Application.Quit();
		}
		
		// Downloading and the loading stages wait for their callbacks; only Finish and EnterGame
		// are handled per frame.
		if(m_levelState == State.Downloading){
			
		}else if(m_levelState == State.Finish){
			// The state leaves Finish before AddFirstRun, so the next frame does not register the
			// first run again.
			m_levelState = State.Loading1;
			m_lbl_stateInfo.text = GetInfoByState(m_levelState);
			m_sl_progressBar.value = 0;
			GameDriver.AddFirstRun(m_gameObject,InitGameConfigCallback);
		}else if(m_levelState == State.Loading1){
			
		}else if(m_levelState == State.Loading2){
			
		}else if(m_levelState == State.Loading3){
			
		}else if(m_levelState == State.EnterGame){
			// Entering is set first, so GameDriver is added only once.
			m_levelState = State.Entering;
			m_gameObject.AddComponent<GameDriver>().GameUpdateJustEnded();
		}	
	}

	/// <summary>
	/// pad is the bytes since the last sample, left at 0 if the count did not grow. Speed is pad /
	/// delta / 1024; e.g. 409600 bytes over 0.8 s gives 409600 / 0.8 / 1024 = 500 KB/S. A
	/// non-positive delta becomes 0.1 s so the division stays finite.
	/// </summary>
	private void UpdateCallback(float progress, uint downloadedLength)
	{
		uint pad = 0;
		if (downloadedLength > m_lastDownloadedLength)
		{
			pad = downloadedLength - m_lastDownloadedLength;
		}

		float curTime = Time.realtimeSinceStartup;
		
		float delta = curTime - m_lastUpdateInternetSpeedTime;

		if (delta <= 0.0f)
		{
			delta = 0.1f;
		}
		
		// On completion the state becomes Finish, and if new bytes arrived the label shows the
		// total as both &1 and &2 with the final speed.
		if (progress >= 1.0f)
		{
			m_levelState = State.Finish;

			if (pad > 0)
			{
				m_downloadSpeed = (uint)(pad / delta * s_1divideby1024);
				m_lbl_stateInfo.text = s_strDownloading.Replace("&1", m_strAllDownloadBytes).Replace("&2", m_strAllDownloadBytes).Replace("&3", string.Format("{0} KB/S", m_downloadSpeed));

				m_lastDownloadedLength = downloadedLength;
				m_lastUpdateInternetSpeedTime = curTime;
			}
		}else{
			// A new sample is taken when the first bytes arrive or after more than 0.8 s; between
			// samples the baseline stays put, so pad and delta keep growing and the shown speed
			// changes about that often.
			if ((pad > 0 && m_downloadSpeed == 0) || delta > 0.8f)
			{
				m_downloadSpeed = (uint)(pad / delta * s_1divideby1024);

				m_lastDownloadedLength = downloadedLength;
				m_lastUpdateInternetSpeedTime = curTime;
			}
			
			// An error text stays on the screen until the error clears.
			if (m_updateErrorCode == UpdateErrorCode.UEC_NOERROR)
			{
				m_lbl_stateInfo.text = s_strDownloading.Replace("&1", string.Format("{0}KB", (uint)(downloadedLength * s_1divideby1024))).Replace("&2", m_strAllDownloadBytes).Replace("&3", string.Format("{0} KB/S",m_downloadSpeed));
			}
		}
		// Progress above 1 is clamped before it reaches the slider.
		if (progress >= 1.0f)
		{
			progress = 1.0f;
		}
		m_sl_progressBar.value = progress;
	}
	
	
	/// <summary>
	/// Each loading stage reports 0..1; reaching 1 moves Loading1 to Loading2 to Loading3,
	/// resetting the bar to 0 each time, and after Loading3 sets EnterGame so Update adds
	/// GameDriver.
	/// </summary>
	public void InitGameConfigCallback(float progress)
	{ 
		
		if (progress >= 1.0f)
		{
			if(m_levelState == State.Loading1){
				m_levelState = State.Loading2;	
				m_lbl_stateInfo.text = GetInfoByState(m_levelState);
				progress = 0;
			}else if(m_levelState == State.Loading2){
				m_levelState = State.Loading3;
				m_lbl_stateInfo.text = GetInfoByState(m_levelState);
				progress = 0;
			}else if(m_levelState == State.Loading3){
				m_levelState = State.EnterGame;
			}
		}
		
		if (progress >= 1.0f)
		{
			progress = 1.0f;
		}
		m_sl_progressBar.value = progress;
	}
			   
	void CocoLogoOnFinished()
	{
		m_go_cocoLogo.SetActive(false);
		m_go_beldaliaLogo.SetActive(true);
	}

	void TweenOnFinished()
	{
		m_go_beldaliaLogo.SetActive(false);
		m_go_assetUpdate.SetActive(true);
		m_go_offset.SetActive(true);
		StartCoroutine(CheckGameUpdate.CheckUpdate(CheckUpdateCallback, SetErrorCode, UpdateBytesCountCallback));
	}

	/// <summary>
	/// Only a changed code rewrites the label; a return to UEC_NOERROR restores the current state's
	/// text.
	/// </summary>
	private void SetErrorCode(UpdateErrorCode error)
	{
		if (error != m_updateErrorCode)
		{
			m_updateErrorCode = error;
			m_lbl_stateInfo.text = GetInfoByUpdateErrorCode();
		}
	}

	/// <summary>
	/// Check progress drives the bar; at 1 it switches to Downloading, shows the CheckUpdate text
	/// and starts the download.
	/// </summary>
	private void CheckUpdateCallback(float progress)
	{
		m_sl_progressBar.value = progress;
		if(progress >= 1.0f){
			m_levelState = State.Downloading;
			m_lbl_stateInfo.text = GetInfoByState(m_levelState);
			
			UpdateGame();
		}
	}

	private void UpdateBytesCountCallback(uint bytesCount)
	{
		// Rounds up to whole kilobytes, e.g. 1500 bytes * (1/1024) = 1.46, shown as 2KB.
		m_strAllDownloadBytes = string.Format("{0}KB",(uint)Mathf.CeilToInt(bytesCount * s_1divideby1024));
	}

	public void UpdateGame()
	{
		StartCoroutine(CheckGameUpdate.UpdateGame(UpdateCallback, SetErrorCode));
		m_lastDownloadedLength = 0;
		// Sampling restarts from zero bytes and the current time.
		m_lastUpdateInternetSpeedTime = Time.realtimeSinceStartup;
	}
	
	private string GetInfoByState(State currentState)
	{
		// Starting from the current label keeps its text for Finish, EnterGame and Entering, which
		// have no case; Downloading maps to the CheckUpdate string.
		string result = m_lbl_stateInfo.text;
		switch(currentState)
		{
		case State.Checking:
			result = s_strChecking;
			break;
		case State.Downloading:
			result = s_strCheckDownload;
			break;						
		case State.Loading1:
			result = s_strLoading1;
			break;
			
		case State.Loading2:
			result = s_strLoading2;
			break;
			
		case State.Loading3:
			result = s_strLoading3;
			break;
		default:break;
		}
		return result;
	}

	/// <summary>
	/// Error texts take precedence; with no error the current state's text is used.
	/// </summary>
	private string GetInfoByUpdateErrorCode()
	{
		string result;
		switch (m_updateErrorCode)
		{
		case UpdateErrorCode.UEC_CHECKERROR:
		{
			result = s_strCheckError;
		}
		break;
			
		case UpdateErrorCode.UEC_DOWNLOADERROR:
		{
			result = s_strDownloadError;
		}
		break;
			
		default:
		case UpdateErrorCode.UEC_NOERROR:
		{
			result = GetInfoByState(m_levelState);
		}
		break;
		}
		return result;
	}

	void AlertButtonClick(GameObject go)
	{
		m_bClickUpdateBtn = true;
		Application.Quit();
	}
	/// <summary>
	/// The label and alert change only when the alert object was found, but the URL is stored
	/// either way.
	/// </summary>
	private void InternalShowOverdueAlert(string url)
	{
		if (m_go_alert != null)
		{
			m_needUpdateLabel.text = s_txtNeedUpdate;
			m_go_alert.SetActive(true);
		}

		m_linkURL = url;
	}
	static public void ShowOverdueAlert(string url)
	{
		if (s_activeAssetUpdate != null)
		{
			s_activeAssetUpdate.InternalShowOverdueAlert(url);
		}
	}
}
